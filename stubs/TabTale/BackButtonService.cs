// Stand-in for TabTale's back button service: the back key goes to the newest registered handler first.
using System.Collections.Generic;
using UnityEngine;

namespace TabTale
{
    public interface IBackButtonHandler
    {
        bool HandleBackButton();
    }

    public static class BackButtonService
    {
        private static readonly List<IBackButtonHandler> handlers = new List<IBackButtonHandler>();
        private static BackButtonRunner runner;

        public static void Register(IBackButtonHandler handler)
        {
            if (!runner)
            {
                var go = new GameObject("BackButtonService");
                runner = go.AddComponent<BackButtonRunner>();
                Object.DontDestroyOnLoad(go);
            }

            handlers.Remove(handler);
            handlers.Add(handler);
        }

        public static void Unregister(IBackButtonHandler handler)
        {
            handlers.Remove(handler);
        }

        internal static void Poll()
        {
            if (!Input.GetKeyDown(KeyCode.Escape))
                return;

            var offered = handlers.ToArray();
            for (int i = offered.Length - 1; i >= 0; i--)
            {
                var destroyed = offered[i] is Object obj && !obj;
                if (!destroyed && handlers.Contains(offered[i]) && offered[i].HandleBackButton())
                    return;
            }
        }
    }

    internal class BackButtonRunner : MonoBehaviour
    {
        private void Update()
        {
            BackButtonService.Poll();
        }
    }
}
