/*
 * Runs the login screen and the flows around it. On start, a non-blank Demo.txt streaming asset
 * switches to a one-button demo form with credentials taken from the file. Otherwise the stored
 * token is checked and the login form is shown. Each form is rebuilt from a list of Form.Field
 * entries whose callbacks write into the shared id, password, passwordConfirmation and
 * firstLogInToken fields, and ResetValidation clears all four before each of the five form
 * builders runs. Submit handlers check those fields locally and call Authentication, then report
 * results through the form's single error field. A successful login checks the login logs, so the
 * terms screen appears on first login, and then reaches StartGame.
 */
using System.Linq;
using System.Security;
using Veldador.Modele;
using Veldador.Runner;
using Veldador.Web;
using Newtonsoft.Json;
using Sentry;
using TMPro;
using IXMETEC.Tools;
using IXMETEC.UI;
using IXMETEC.UI.Toaster;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Veldador
{
    public class AuthManager : MonoBehaviour
    {
        static AuthManager Instance;
        /// <summary>
        /// Only SetFirstLogInForm activates this object.
        /// </summary>
        [SerializeField] GameObject MentionLegales;
        [SerializeField] Button QuitButton;
        [SerializeField] TextMeshProUGUI Version;
        [Header("Icons")]
        [SerializeField] Sprite EmailIcon;
        [SerializeField] Sprite PasswordIcon;
        [SerializeField] Sprite ArrowIcon;
        [SerializeField] Sprite ErrorIcon;

        /// <summary>
        /// Holds the email or user name on the login and forgot-password forms, and the temporary
        /// code on the new-password form, because that form also routes its code field through
        /// emailEdit.
        /// </summary>
        private string id;
        private string password;
        private string firstLogInToken;
        private string passwordConfirmation;

        [SerializeField] Form m_Form;

        /// <summary>
        /// Verbatim string, so the doubled quote stands for one double-quote character in the set.
        /// ValidPassword tests membership against this set.
        /// </summary>
        static string SpecialChars = @"!@$%^*()_,.?"":{}|<>";
        /// <summary>
        /// Describes the same four character classes and 10-character minimum that ValidPassword
        /// enforces.
        /// </summary>
        static string PasswordRequierement = "Doit contenir au moins 10 caractères, dont une minuscule, une majuscule, un chiffre, et un caractère spécial parmi : " + SpecialChars;
        /// <summary>
        /// Static so it survives the switch back to the auth place. LogOut(string) sets it, and the
        /// next SetConnexionForm shows it once and clears it.
        /// </summary>
        static string PendingError = null;

        public static event System.Action AuthenticatedEvent;
        public static event System.Action UnauthenticatedEvent;

        /// <summary>
        /// The quit button and version label are wired in both branches. Only the non-demo branch
        /// looks at a stored token.
        /// </summary>
        void Start()
        {
            QuitButton.onClick.AddListener(QuitGame);
            Version.text = "Version " + Application.version;

            // A whitespace-only or empty result means a normal build.
            var demoUser = DemoUser();
            if (!string.IsNullOrWhiteSpace(demoUser))
            {
                Authentication.IsDemoVersion = true;
                SetDemoForm(demoUser);
            }
            else
            {
                // The check runs asynchronously, so the login form below is shown at once and is
                // left behind by StartGame if the token turns out to be valid.
                Authentication.IsCurrentTokenValid().Then(IsCurrentTokenValid);

                SetConnexionForm();
            }
        }

        /// <summary>
        /// Demo.txt is expected to hold the identifier on its first line and the password on its
        /// second (see SetDemoForm).
        /// </summary>
        string DemoUser()
        {
            return Utilities.ReadStreamingAssets("Demo.txt");
        }

        /// <summary>
        /// A rejected token is cleared through LogOut so that the user logs in again from the form
        /// already on screen.
        /// </summary>
        void IsCurrentTokenValid(bool isValid)
        {
            if (isValid)
            {
                StartGame();
            }
            else
            {
                Authentication.LogOut();
            }
        }

        /// <summary>
        /// The fields are added in display order. Submitting goes through ConnectConfirmation, and
        /// the option link swaps to the forgot-password form.
        /// </summary>
        void SetConnexionForm()
        {
            ResetValidation();

            var fields = new System.Collections.Generic.List<Form.Field>();

            fields.Add(new Form.Field { type = Form.FieldType.Title, text = "Connexion" });

            // The input is prefilled from the "user.email" PlayerPrefs key. PlayerPrefs returns an
            // empty string when the key is absent.
            fields.Add(new Form.Field { type = Form.FieldType.InputField, text = "Email ou nom d'utilisateur", inputText = PlayerPrefs.GetString("user.email"), stringAction = emailEdit, icon = EmailIcon, Height = 50 });
            // InvalidPassword is supplied as the field's predicate, so the password rules are
            // evaluated against the typed text.
            fields.Add(new Form.Field { type = Form.FieldType.InputField, text = "Mot de passe*", stringAction = passwordEdit, infoPredicat = InvalidPassword, icon = PasswordIcon, Height = 50 });

            fields.Add(new Form.Field { type = Form.FieldType.Separator });
            fields.Add(new Form.Field { type = Form.FieldType.Blank, Height = 10 });
            fields.Add(new Form.Field { type = Form.FieldType.UniqueSubmitButton, text = "Se connecter", action = ConnectConfirmation });
            fields.Add(new Form.Field { type = Form.FieldType.Blank, Height = 10 });

            fields.Add(new Form.Field { type = Form.FieldType.Option, text = "Mot de passe oublié ?", action = SetForgetPasswordForm, Height = 30 });

            fields.Add(new Form.Field { type = Form.FieldType.UniqueError, icon = ErrorIcon, Height = 30 });

            m_Form.SetForm(fields.ToArray());

            // Must run after SetForm, because SetForm builds the UniqueError field that
            // SetErrorField writes into.
            if (PendingError != null)
            {
                m_Form.SetErrorField(PendingError, Color.red, ErrorIcon);
                PendingError = null;
            }
        }

        /// <summary>
        /// Registration form: a registration code plus a password typed twice, submitted through
        /// FirstLogInConfirmation. It also reveals the legal notice object.
        /// </summary>
        void SetFirstLogInForm()
        {
            MentionLegales.SetActive(true);
            ResetValidation();

            m_Form.SetForm(new Form.Field[] { new Form.Field { type = Form.FieldType.Title, text = "Inscription" },

                    new Form.Field { type = Form.FieldType.InputField, text = "Code d'inscription", stringAction = firstLogInTokenEdit, icon = EmailIcon, Height = 50 },
                    new Form.Field { type = Form.FieldType.InputField, text = "Mot de passe*", stringAction = passwordEdit, infoPredicat = InvalidPassword, icon = PasswordIcon, Height = 50 },
                    new Form.Field { type = Form.FieldType.InputField, text = "Confirmer le mot de passe*", stringAction = passwordConfirmationEdit, icon = PasswordIcon, Height = 50 },

                    new Form.Field { type = Form.FieldType.Separator },
                    new Form.Field { type = Form.FieldType.Option, text = "J'ai déjà un compte", action = SetConnexionForm, icon = ArrowIcon, Height = 30 },
                    new Form.Field { type = Form.FieldType.UniqueError, icon = ErrorIcon, Height = 30 },
                    new Form.Field { type = Form.FieldType.UniqueSubmitButton, text = "Confirmer", action = FirstLogInConfirmation }
            });
        }

        /// <summary>
        /// The email typed here goes into id through emailEdit, and ForgetPassword sends that
        /// value.
        /// </summary>
        void SetForgetPasswordForm()
        {
            ResetValidation();

            var fields = new System.Collections.Generic.List<Form.Field>();
            fields.Add(new Form.Field { type = Form.FieldType.Title, text = "Mot de passe oublié" });
            fields.Add(new Form.Field { type = Form.FieldType.InputField, text = "Email", stringAction = emailEdit, icon = EmailIcon, Height = 50 });
            fields.Add(new Form.Field { type = Form.FieldType.Separator });
            fields.Add(new Form.Field { type = Form.FieldType.Blank, Height = 10 });
            fields.Add(new Form.Field { type = Form.FieldType.UniqueSubmitButton, text = "Réinitialiser le mot de passe", action = ForgetPassword });
            fields.Add(new Form.Field { type = Form.FieldType.Blank, Height = 10 });
            fields.Add(new Form.Field { type = Form.FieldType.Option, text = "Retour à l'écran de connexion", action = SetConnexionForm, Height = 30 });
            fields.Add(new Form.Field { type = Form.FieldType.UniqueError, icon = ErrorIcon, Height = 30 });
            fields.Add(new Form.Field { type = Form.FieldType.Blank, Height = 10 });

            m_Form.SetForm(fields.ToArray());
        }

        /// <summary>
        /// Reached only after the server confirms that the reset mail was sent. The "Code
        /// temporaire" input writes into id, which ChangePassword sends as the first argument of
        /// ResetPassword.
        /// </summary>
        void SetNewPasswordForm()
        {
            ResetValidation();

            var fields = new System.Collections.Generic.List<Form.Field>();
            fields.Add(new Form.Field { type = Form.FieldType.Title, text = "Changement de mot de passe" });
            fields.Add(new Form.Field { type = Form.FieldType.Option, text = "Votre demande de réinitialisation de mot de passe est prise en compte. Vous allez recevoir un mail avec un code temporaire à indiquer sur l'écran suivant", Height = 100 });
            fields.Add(new Form.Field { type = Form.FieldType.InputField, text = "Code temporaire", stringAction = emailEdit, Height = 50 });
            fields.Add(new Form.Field { type = Form.FieldType.InputField, text = "Nouveau mot de passe", stringAction = passwordEdit, icon = PasswordIcon, Height = 50 });
            fields.Add(new Form.Field { type = Form.FieldType.InputField, text = "Confirmation du mot de passe", stringAction = passwordConfirmationEdit, icon = PasswordIcon, Height = 50 });

            fields.Add(new Form.Field { type = Form.FieldType.Separator });
            fields.Add(new Form.Field { type = Form.FieldType.Blank, Height = 10 });
            fields.Add(new Form.Field { type = Form.FieldType.UniqueSubmitButton, text = "Changer le mot de passe", action = ChangePassword });
            fields.Add(new Form.Field { type = Form.FieldType.Blank, Height = 10 });
            fields.Add(new Form.Field { type = Form.FieldType.Option, text = "Retour à l'écran de connexion", action = SetConnexionForm, Height = 30 });
            fields.Add(new Form.Field { type = Form.FieldType.UniqueError, icon = ErrorIcon, Height = 30 });

            m_Form.SetForm(fields.ToArray());
        }


        bool InvalidPassword(string pass)
        {
            return !ValidPassword(pass);
        }

        /// <summary>
        /// pass must be non-null, because its Length is read first. Anything under 10 characters
        /// fails immediately. Otherwise each character can set one of four flags, and the loop
        /// returns as soon as all four are set. Example: "Abcdefgh1!" has length 10, with A upper,
        /// b lower, 1 a number and ! special, so it returns true. "abcdefghi1" has no upper-case
        /// letter or special character, so it returns false. char.IsNumber also accepts non-ASCII
        /// numeric characters.
        /// </summary>
        bool ValidPassword(string pass)
        {
            bool hasMinusc = false;
            bool hasMajusc = false;
            bool hasNumber = false;
            bool hasSpecial = false;

            if (pass.Length < 10)
            {
                return false;
            }

            foreach (var c in pass)
            {
                // The early exit is tested before the current character. When the last character
                // completes the set, the final return below handles it.
                if (hasMinusc && hasMajusc && hasNumber && hasSpecial)
                {
                    return true;
                }

                if (!hasMajusc && char.IsUpper(c))
                    hasMajusc = true;

                if (!hasMinusc && char.IsLower(c))
                    hasMinusc = true;

                if (!hasNumber && char.IsNumber(c))
                    hasNumber = true;

                if (!hasSpecial && SpecialChars.Contains(c))
                    hasSpecial = true;
            }

            return hasMinusc && hasMajusc && hasNumber && hasSpecial;
        }

        /// <summary>
        /// Splits the demo file on StringSplitters.NewLine. When fewer than two parts come back, id
        /// and password stay empty, so "Commencer" ends in the "all fields" error instead of a
        /// login call.
        /// </summary>
        void SetDemoForm(string demoUser)
        {
            ResetValidation();

            var creds = demoUser.Split(StringSplitters.NewLine);
            if (creds != null && creds.Length >= 2)
            {
                id = creds[0];
                password = creds[1];
            }

            var fields = new System.Collections.Generic.List<Form.Field>();

            fields.Add(new Form.Field { type = Form.FieldType.Title, text = "Veldador Gardiens" });
            fields.Add(new Form.Field { type = Form.FieldType.UniqueSubmitButton, text = "Commencer", action = ConnectConfirmation });
            fields.Add(new Form.Field { type = Form.FieldType.UniqueError, icon = ErrorIcon, Height = 30 });

            m_Form.SetForm(fields.ToArray());
        }

        /// <summary>
        /// Shared by the login and demo forms. It only checks that both values are non-empty; the
        /// password rules are not applied here.
        /// </summary>
        void ConnectConfirmation()
        {
            m_Form.HideError();

            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(password))
            {
                Connect();
            }
            else
            {
                m_Form.SetErrorField("Tous les champs doivent être remplis", Color.red, ErrorIcon);
            }
        }

        /// <summary>
        /// The form stays disabled on success, because the flow continues into
        /// CheckForFirstLoginAndStartGame. The form is re-enabled only when the login fails, or
        /// later when the log lookup fails.
        /// </summary>
        public void Connect()
        {
            m_Form.Disable();
            Authentication
                .LogIn(id, password)
                .Then(CheckForFirstLoginAndStartGame)
                .Catch(err =>
                {
                    m_Form.Enable();
                    m_Form.SetErrorField("Identifiants ou mot de passe incorrect", Color.red, ErrorIcon);
                    Debug.LogError(err);
                });
        }

        /// <summary>
        /// Checks presence of all three values first, then equality of the two passwords, and only
        /// then calls the server.
        /// </summary>
        void FirstLogInConfirmation()
        {
            m_Form.HideError();

            if (!string.IsNullOrEmpty(firstLogInToken) && !string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(passwordConfirmation))
            {
                if (password == passwordConfirmation)
                {
                    FirstLogIn();
                }
                else
                {
                    m_Form.SetErrorField("Les mots de passes ne correspondent pas", Color.red, ErrorIcon);
                }
            }
            else
            {
                m_Form.SetErrorField("Tous les champs doivent être remplis", Color.red, ErrorIcon);
            }
        }

        /// <summary>
        /// On success the user is sent back to the login form. Its ResetValidation clears the
        /// fields, so the new password has to be typed again to log in.
        /// </summary>
        void FirstLogIn()
        {
            m_Form.Disable();

            Authentication
                .ValidateUser(firstLogInToken, password)
                .Then(() =>
                {
                    m_Form.Enable();
                    SetConnexionForm();
                })
                .Catch(err =>
                {
                    m_Form.Enable();
                    m_Form.SetErrorField("Code d'inscription invalide", Color.red, ErrorIcon);
                    var serviceErr = (APIErrorException)err;
                    TaggedLog.LogError(TaggedLog.LogTag.WebRequestError, serviceErr.code + "\n" + serviceErr.message);
                });
        }

        /// <summary>
        /// The form is not disabled during this request. The outcome is chosen by the exact text
        /// the server returns in stringValue.
        /// </summary>
        void ForgetPassword()
        {
            if (!string.IsNullOrWhiteSpace(id))
            {
                Authentication
                    .ForgetPass(id)
                    .Then(res =>
                    {
                        Debug.Log(res);
                        // Matching uses the literal response text, so any other wording, including
                        // a success message phrased differently, falls to default and is shown raw
                        // after "error ".
                        switch (res.stringValue)
                        {
                            case "Un email a été envoyé grâce aux informations fournies":
                                SetNewPasswordForm();
                                break;
                            case "invalid_email":
                                m_Form.SetErrorField("Aucun compte ne correspond à cette adresse email", Color.red, ErrorIcon);
                                break;
                            case "empty_username":
                                m_Form.SetErrorField("Adresse email invalide", Color.red, ErrorIcon);
                                break;
                            default:
                                m_Form.SetErrorField("error " + res.stringValue, Color.red, ErrorIcon);
                                break;
                        }
                    })
                    .Catch(err =>
                    {
                        m_Form.SetErrorField("Une erreur s'est produite", Color.red, ErrorIcon);
                        var serviceErr = (APIErrorException)err;
                        TaggedLog.LogError(TaggedLog.LogTag.WebRequestError, serviceErr.code + "\n" + serviceErr.message);
                    });
            }
            else
            {
                m_Form.SetErrorField("Veuillez entrer une adresse email", Color.red, ErrorIcon);
            }
        }

        /// <summary>
        /// The checks run in order: code, then password, then the match. Each failure shows its
        /// message and stops. The first failure hides the later ones.
        /// </summary>
        void ChangePassword()
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                m_Form.SetErrorField("Veuillez entrer le code reçu par mail", Color.red, ErrorIcon);
                return;
            }
            if (string.IsNullOrWhiteSpace(password))
            {
                m_Form.SetErrorField("Veuillez entrer un mot de passe", Color.red, ErrorIcon);
                return;
            }
            if (password != passwordConfirmation)
            {
                m_Form.SetErrorField("Les mot de passe doivent correspondre", Color.red, ErrorIcon);
                return;
            }

            Authentication
                .ResetPassword(id, password)
                .Then(res =>
                {
                    switch (res.stringValue)
                    {
                        // The success text from the server is shown in green through the same
                        // error field, and the form stays on this screen.
                        case "Le mot de passe a été modifié.":
                            m_Form.SetErrorField(res.stringValue, Color.green, ErrorIcon);
                            break;
                        default:
                            m_Form.SetErrorField("Erreur : " + res.stringValue, Color.red, ErrorIcon);
                            break;
                    }
                })
                .Catch(err =>
                {
                    m_Form.SetErrorField("Une erreur s'est produite", Color.red, ErrorIcon);
                    var serviceErr = (APIErrorException)err;
                    TaggedLog.LogError(TaggedLog.LogTag.WebRequestError, serviceErr.code + "\n" + serviceErr.message);
                });
        }

        /// <summary>
        /// The four field callbacks below each overwrite one shared field on every edit from their
        /// input.
        /// </summary>
        void emailEdit(string email) => id = email;
        void passwordEdit(string pw) => password = pw;
        void passwordConfirmationEdit(string pw) => passwordConfirmation = pw;
        void firstLogInTokenEdit(string firstLogIn) => firstLogInToken = firstLogIn;

        /// <summary>
        /// A chained assignment, so all four fields become the empty string, not null.
        /// </summary>
        void ResetValidation() => id = password = passwordConfirmation = firstLogInToken = "";

        /// <summary>
        /// A null or empty set of "login" logs is treated as the first connection, so the CGU
        /// document must be accepted before StartGame runs. If the lookup fails, the form is
        /// re-enabled and the game does not start.
        /// </summary>
        void CheckForFirstLoginAndStartGame()
        {
            Log.GetTypeLogs("login")
                .Then(logs =>
                    {
                        if (logs == null || logs.Length == 0)
                        {
                            CGU.Display(CGU.CGU_ID, WebURIs.AWSUri + "assets/CGU_Veldador_SOLLADEX.pdf", "Conditions générales d'utilisation", () => StartGame());
                        }
                        else
                        {
                            StartGame();
                        }
                    })
                .Catch(err =>
                {
                    m_Form.Enable();
                    TaggedLog.LogError(TaggedLog.LogTag.WebRequestError, "Failed to check if first connexion - " + err);
                });
        }

        /// <summary>
        /// The event must be raised before waiting on the cache, because Initializer starts the
        /// cache loads from its AuthenticatedEvent handler. The login log and course start are
        /// deferred until CacheDone is true.
        /// </summary>
        void StartGame()
        {
            SessionMenu.SetLogOutAction(LogOut);
            PlaceManager.GoToPlace(PlaceManager.PlaceName.Outdoor);

            AuthenticatedEvent?.Invoke();

            ConfigureSentry();

            Initializer.InvokeAfterCaching(() =>
                {
                    Log.Send(Log.LogTypeEnum.LogIn);
                    CourseRunner.StartCourse();
                });
        }

        /// <summary>
        /// Static, so SessionMenu (through StartGame) and other code can call it without an
        /// instance. It raises UnauthenticatedEvent before moving back to the auth place.
        /// </summary>
        public static void LogOut()
        {
            Authentication.LogOut();

            UnauthenticatedEvent?.Invoke();

            PlaceManager.GoToPlace(PlaceManager.PlaceName.Auth);
        }

        /// <summary>
        /// The reason is stored after LogOut returns, and it appears only when SetConnexionForm
        /// next builds the login form.
        /// </summary>
        public static void LogOut(string reason)
        {
            LogOut();
            PendingError = reason;
        }

        public void QuitGame()
        {
            // The two actions line up by index with the "Oui" and "Non" labels.
            Proposal.Display("Quitter le jeu", "Voulez vous quitter le jeu ?", new string[] { "Oui", "Non" }, new System.Action<Proposal>[]
            {
                proposal => {Application.Quit(); proposal.Hide(); },
                proposal => proposal.Hide()
            });
        }

        /// <summary>
        /// Attaches the stored user identity to Sentry's scope. Missing PlayerPrefs keys give empty
        /// strings.
        /// </summary>
        public void ConfigureSentry()
        {
            SentrySdk.ConfigureScope(scope =>
            {
                scope.User = new SentryUser()
                {
                    Email = PlayerPrefs.GetString("user.email"),
                    Id = PlayerPrefs.GetString("user.id"),
                    Username = PlayerPrefs.GetString("user.name")
                };
            });
        }
    }
}
