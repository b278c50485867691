/*
 * Fades every Renderer under a transform, including inactive ones. Each material is first switched
 * to Standard-shader blend settings and then gets an async Task that lowers _Color alpha from 1 to
 * 0. A coroutine on GameManager waits until every Task in the static allTask list completes, then
 * clears the list and calls onEnd. Every FadeAway and Appear call clears and refills that same
 * list, so a waiter from an earlier call ends up watching the tasks of the latest call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace IXMETEC.Tools
{
    public static class Objects
    {
        /// <summary>
        /// Default fade length in seconds for the overloads that take none.
        /// </summary>
        static float duration = 2f;
        /// <summary>
        /// Milliseconds between alpha steps; it also sets the step size in Fade.
        /// </summary>
        static int smoothness = 20;
        public enum BlendMode
        {
            Opaque,
            Cutout,
            FadeOut,
            FadeIn,
            Transparent
        }

        private static List<Task> allTask;

        public static void FadeAway(Transform obj, Action onEnd = null)
        {
            FadeAway(obj, duration, onEnd);
        }
        public static void FadeAway(Transform obj, float duration, Action onEnd = null)
        {
            //Fade out all childMeshRenderers
            List<Renderer> childMeshRenderers = new List<Renderer>();
            obj.GetComponentsInChildren(true, childMeshRenderers);
            if (allTask == null)
            {
                allTask = new List<Task>();
            }
            else
            {
                allTask.Clear();
            }
            foreach (Renderer item in childMeshRenderers)
            {
                // Renderer.material makes a per-renderer material copy, so the fade does not touch
                // shared materials.
                ChangeRenderMode(item.material, Tools.Objects.BlendMode.FadeOut);
                Task task = Fade(item.material, duration);

                allTask.Add(task);
            }

            GameManager.Instance.StartCoroutine(WaitForAllTasks(onEnd));
        }

        /// <summary>
        /// WaitUntil re-checks once per frame. With an empty list it passes at once, so onEnd still
        /// runs even when there are no renderers.
        /// </summary>
        private static System.Collections.IEnumerator WaitForAllTasks(Action onEnd)
        {
            yield return new WaitUntil(() =>
            {
                for (int i = 0; i < allTask.Count; i++)
                {
                    if (!allTask[i].IsCompleted)
                    {
                        return false;
                    }
                }
                return true;
            });
            allTask.Clear();
            onEnd?.Invoke();
        }

        public static void Appear(Transform obj, float duration, Action onEnd = null)
        {
            if (allTask == null)
            {
                allTask = new List<Task>();
            }
            else
            {
                allTask.Clear();
            }
            List<Renderer> childMeshRenderers = new List<Renderer>();
            obj.GetComponentsInChildren(true, childMeshRenderers);
            foreach (Renderer item in childMeshRenderers)
            {
                // Fade always lowers alpha. Under the FadeIn blend the output is source times (1 -
                // alpha) plus destination times alpha, so falling alpha makes the object more
                // visible.
                ChangeRenderMode(item.material, Tools.Objects.BlendMode.FadeIn);
                Task task = Fade(item.material, duration);
                allTask.Add(task);
            }
            GameManager.Instance.StartCoroutine(WaitForAllTasks(onEnd));
        }

        /// <summary>
        /// Switches every material to Opaque and calls onEnd synchronously. The duration parameter
        /// plays no part.
        /// </summary>
        public static void AppearInstant(Transform obj, float duration, Action onEnd = null)
        {
            List<Renderer> childMeshRenderers = new List<Renderer>();
            obj.GetComponentsInChildren(true, childMeshRenderers);
            foreach (Renderer item in childMeshRenderers)
            {
                ChangeRenderMode(item.material, Tools.Objects.BlendMode.Opaque);
            }

            onEnd?.Invoke();
        }

        public static async Task Fade(Material mat)
        {
            await Fade(mat, duration);
        }

        /// <summary>
        /// Example with duration 2: each step is 20 / 2000 = 0.01, giving about 100 iterations with
        /// at least 20 ms between them, or roughly 2 seconds. The final alpha written may be a
        /// little below 0 because of float rounding.
        /// </summary>
        public static async Task Fade(Material mat, float duration)
        {
            float progress = 1;

            while (progress >= 0)
            {
                //Decrease progress
                progress -= (smoothness / (duration * 1000));

                //Apply alpha to material
                Color newColor = new Color(1f, 1f, 1f, progress);
                mat.SetColor("_Color", newColor);

                //Wait the smootheness
                await Task.Delay(smoothness);
            }
        }

        /// <summary>
        /// Sets the Standard shader's blend factors, depth write and keyword set for each mode. A
        /// renderQueue of -1 falls back to the shader's default queue, 2450 is the alpha-test queue
        /// and 3000 is the transparent queue. Any other enum value changes nothing.
        /// </summary>
        public static void ChangeRenderMode(Material standardShaderMaterial, BlendMode blendMode)
        {
            switch (blendMode)
            {
                case BlendMode.Opaque:
                    standardShaderMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                    standardShaderMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                    standardShaderMaterial.SetInt("_ZWrite", 1);
                    standardShaderMaterial.DisableKeyword("_ALPHATEST_ON");
                    standardShaderMaterial.DisableKeyword("_ALPHABLEND_ON");
                    standardShaderMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    standardShaderMaterial.renderQueue = -1;
                    break;
                case BlendMode.Cutout:
                    standardShaderMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                    standardShaderMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                    standardShaderMaterial.SetInt("_ZWrite", 1);
                    standardShaderMaterial.EnableKeyword("_ALPHATEST_ON");
                    standardShaderMaterial.DisableKeyword("_ALPHABLEND_ON");
                    standardShaderMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    standardShaderMaterial.renderQueue = 2450;
                    break;
                case BlendMode.FadeOut:
                    standardShaderMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                    standardShaderMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    standardShaderMaterial.SetInt("_ZWrite", 0);
                    standardShaderMaterial.DisableKeyword("_ALPHATEST_ON");
                    standardShaderMaterial.EnableKeyword("_ALPHABLEND_ON");
                    standardShaderMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    standardShaderMaterial.renderQueue = 3000;
                    break;
                case BlendMode.FadeIn:
                    standardShaderMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    standardShaderMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                    standardShaderMaterial.SetInt("_ZWrite", 0);
                    standardShaderMaterial.DisableKeyword("_ALPHATEST_ON");
                    standardShaderMaterial.EnableKeyword("_ALPHABLEND_ON");
                    standardShaderMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    standardShaderMaterial.renderQueue = 3000;
                    break;
                case BlendMode.Transparent:
                    standardShaderMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                    standardShaderMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    standardShaderMaterial.SetInt("_ZWrite", 0);
                    standardShaderMaterial.DisableKeyword("_ALPHATEST_ON");
                    standardShaderMaterial.DisableKeyword("_ALPHABLEND_ON");
                    standardShaderMaterial.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                    standardShaderMaterial.renderQueue = 3000;
                    break;
                default:
                    break;
            }
        }
    }
}
