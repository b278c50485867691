using Veldador.Config;
using UnityEngine;

namespace Veldador.Web
{
  public static class WebURIs
  {
    public static string HasuraUri
    {
      get
      {

#if SIMU_HASURA
        return("http://127.0.0.1:8080/v1/graphql");
#elif SIMU_ENV_HASURA
        return("http://devserver.example/hasura/v1/graphql");
#else
        return VeldadorConfig.CurrentJob == VeldadorConfig.Job.Gardien ?
                "https://back.veldador-gardiens.example/v1/graphql"
                : "https://veldador-rs.example/hasura/v1/graphql";
#endif
      }
    }

    public static string AuthenticationUri
    {
      get
      {
#if SIMU_AUTH
        return("http://localhost:8080/");
#elif SIMU_ENV_AUTH
        return("http://devserver.example/webhook/");
#else
        return VeldadorConfig.CurrentJob == VeldadorConfig.Job.Gardien ?
                "https://webhook.veldador-gardiens.example/"
                : "https://veldador-rs.example/webhook/";
#endif
      }
    }

    public static string AWSUri
    {
      get
      {
#if SIMU_AWS
        return("http://127.0.0.1:8080/storage/");
#else
        return VeldadorConfig.CurrentJob == VeldadorConfig.Job.Gardien ?
                "https://gardiens-bucket.storage.example/"
                : "https://rs-bucket.storage.example/";
#endif
      }
    }

    public static readonly string ZalvatroURL = "https://training-portal.example/";
  }
}
