/*
 * Makes a scene object clickable: hovering shows a hand cursor, and a press and release while
 * hovering sends each configured signal through SignalManager and toggles an optional name panel.
 * At play start, an object with its own Collider, or its own MeshRenderer when UseMeshRenderer is
 * set, handles itself. Otherwise it adds this component to each qualifying direct child; those
 * children only report hover to it, and it does the cursor and click work in Update. ChangeEffect
 * switches which of two signal lists a click sends.
 */
using System.Collections;
using IXMETEC.Tools;
using IXMETEC.Tools.Signal;
using IXMETEC.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Veldador
{

    /// <summary>
    /// ExecuteAlways makes these callbacks run in the editor too; the Application.isPlaying checks
    /// keep setup, hover and clicks to play mode, while OnEnable and OnDisable still toggle
    /// colliders in edit mode.
    /// </summary>
    [ExecuteAlways]
    public class InteractiveObject : MonoBehaviour
    {
        [SerializeField]
        private string Name = "";
        [SerializeField]
        private float PanelShowTime = 5;

        [SerializeField]
        private string[] SignalID;
        [SerializeField]
        private string[] SecondEffect_SignalID;

        [SerializeField]
        private bool UseMeshRenderer;

        /// <summary>
        /// True sends SignalID and false sends SecondEffect_SignalID.
        /// </summary>
        bool DoubleEffect = true;
        Collider[] Colliders;
        bool IsChild;
        /// <summary>
        /// The object whose Over flag hover sets: itself when it handles itself, the spawning
        /// object for generated children, and null on an object that passed hover to children.
        /// </summary>
        InteractiveObject Parent;

        bool CursorChanged;
        bool Over;
        bool mouseDown;


        InteractionPanelScript namePanel;

        void Awake()
        {
            Colliders = GetComponents<Collider>();
        }
        void Start()
        {
            namePanel = GetComponentInChildren<InteractionPanelScript>();
            if (Application.isPlaying)
            {
                if (!string.IsNullOrWhiteSpace(Name) && namePanel != null)
                {
                    namePanel.SetText(Name);
                }
                else if (string.IsNullOrWhiteSpace(Name) && namePanel != null)
                {
                    // With a blank Name the panel is removed, so later clicks skip the panel.
                    Destroy(namePanel.gameObject);
                }
            }


            if (Application.isPlaying)
            {
                if (!IsChild)
                {
                    bool isInteractive = false;

                    if (UseMeshRenderer)
                    {
                        isInteractive = GetComponent<MeshRenderer>() != null;
                    }
                    else
                    {
                        isInteractive = GetComponent<Collider>() != null;
                    }

                    if (isInteractive)
                    {
                        // Marking itself as a child with Parent = this skips child generation,
                        // while its Update still runs because Parent equals this.
                        IsChild = true;
                        Parent = this;
                    }
                }

                //this object is child, stop start
                if (IsChild)
                {
                    if (UseMeshRenderer && GetComponent<MeshCollider>() == null)
                        gameObject.AddComponent<MeshCollider>();
                    return;
                }



                for (int i = 0; i < transform.childCount; i++)
                {
                    Transform child = transform.GetChild(i);


                    if (child.GetComponent<InteractionPanelScript>())
                        continue;


                    InteractiveObject childInt = child.GetComponent<InteractiveObject>();

                    bool lacksComponent = false;
                    if (UseMeshRenderer)
                    {
                        lacksComponent = child.GetComponent<MeshRenderer>() == null;
                    }
                    else
                    {
                        lacksComponent = child.GetComponent<Collider>() == null;
                    }

                    if (childInt != null || lacksComponent)
                        continue;


                    // AddComponent runs the new component's Awake at once but its Start only
                    // later, so these fields are set when that Start sees IsChild and returns
                    // early. The signal arrays are shared by reference.
                    InteractiveObject childIntObj = child.gameObject.AddComponent<InteractiveObject>();
                    childIntObj.IsChild = true;
                    childIntObj.SignalID = SignalID;
                    childIntObj.SecondEffect_SignalID = SecondEffect_SignalID;
                    childIntObj.Parent = this;
                    childIntObj.UseMeshRenderer = UseMeshRenderer;
                }
            }


        }

        void ColliderActivation(bool enable)
        {

            for (int i = 0; i < Colliders.Length; i++)
            {
                Colliders[i].enabled = enable;
            }
        }

        void CreatePanel()
        {
            namePanel = GameObject.Instantiate(Resources.Load<GameObject>("UI/InteractionPanel/NamePanel"), transform.position, transform.rotation).GetComponent<InteractionPanelScript>();

            namePanel.gameObject.name = gameObject.name + "_Panel";
            namePanel.transform.SetParent(transform);

        }

        public void ChangeEffect()
        {
            DoubleEffect = !DoubleEffect;
        }

        void Update()
        {
            if (Application.isPlaying)
            {
                // Generated children stop here; they only set the parent's Over in OnMouseOver.
                if (Parent != null && Parent != this)
                {
                    return;
                }

                if (!CursorChanged && Over)
                {
                    InputManager.SetHandCursor();
                    CursorChanged = true;
                }
                else if (CursorChanged && !Over)
                {
                    InputManager.SetDefaultCursor();
                    CursorChanged = false;
                }

                if (CheckClick())
                {
                    if (namePanel != null && !string.IsNullOrWhiteSpace(Name))
                    {
                        StartCoroutine(ShowForXSeconds());
                    }

                    string[] targetID;

                    if (DoubleEffect)
                        targetID = SignalID;
                    else
                        targetID = SecondEffect_SignalID;

                    for (int i = 0; i < targetID.Length; i++)
                    {
                        TaggedLog.Log(TaggedLog.LogTag.Signal, "Signal sent by Intaractive Object " + (string.IsNullOrWhiteSpace(Name)?name: Name));
                        SignalManager.SendSignal(targetID[i]);
                    }
                }

                // Over is cleared every frame, so the hand cursor stays only while OnMouseOver
                // keeps setting it again.
                Over = false;
            }
        }



        void OnMouseOver()
        {
            // Hover is ignored while the pointer is over an EventSystem object such as UI, and on
            // an object with no Parent.
            if (!EventSystem.current.IsPointerOverGameObject() && Application.isPlaying && Parent != null && enabled)
                Parent.Over = true;
        }

        IEnumerator ShowForXSeconds()
        {
            // Clicking while the panel is open closes it at once instead of restarting the timer.
            if (namePanel.IsActivate)
            {
                namePanel.Deactivate();
                yield break;
            }
            namePanel.Activate();
            yield return new WaitForSeconds(PanelShowTime);
            namePanel.Deactivate();
        }

        bool CheckClick()
        {
            // Losing hover drops any pending press, so a press made outside the object never
            // counts; a click needs both press and release while the hand cursor is shown.
            if (!CursorChanged)
            {
                mouseDown = false;
                return false;
            }

            if (Input.GetMouseButtonDown(0))
            {
                mouseDown = true;
                return false;
            }
            else if (mouseDown && Input.GetMouseButtonUp(0))
            {
                return true;
            }

            return false;
        }

        void OnEnable()
        {
            CursorChanged = false;
            Over = false;
            mouseDown = false;
            ColliderActivation(true);
        }

        void OnDisable()
        {
            // Restores the cursor only if this component changed it, and disables this object's
            // colliders so it gets no mouse messages while off.
            if (CursorChanged)
            {
                InputManager.SetDefaultCursor();
                CursorChanged = false;
            }

            ColliderActivation(false);
        }
    }
}
