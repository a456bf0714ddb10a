/*
 * Hooks the button so that a click hides it, shows the optional fade object, waits delaySeconds,
 * then loads sceneName asynchronously while copying the load progress into the optional fill image
 * once per awaited yield.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Threading.Tasks;

namespace GameCore
{
    public class LoadSceneOnButtonClick : MonoBehaviour
    {
        public float delaySeconds = 1f;
        public string sceneName = default;
        public Image progressBarFill = default;
        public Button button = default;
        public GameObject fade = default;

        void Start()
        {
            button.onClick.AddListener(async () => await Load());
        }

        async Task Load()
        {
            button.SetActive(false);
            if (fade != null) fade.SetActive(true);
            // Converted to whole milliseconds: 1.5 seconds becomes 1500, and any fraction below a
            // millisecond is dropped by the cast.
            await Task.Delay((int)(delaySeconds * 1000));
            var loading = SceneManager.LoadSceneAsync(sceneName);
            while (!loading.isDone)
            {
                if (progressBarFill != null)
                {
                    progressBarFill.fillAmount = loading.progress;
                }
                await Task.Yield();
            }
            loading.allowSceneActivation = true;
        }
    }
}
