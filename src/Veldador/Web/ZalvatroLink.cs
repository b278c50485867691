/*
 * Opens WebURIs.ZalvatroURL through Unity's Application.OpenURL.
 */
using UnityEngine;

namespace Veldador.Web
{
  public static class ZalvatroLink
  {
    public static void OpenZalvatro()
    {
      Application.OpenURL(WebURIs.ZalvatroURL);
    }
  }
}
