using System.Collections;
using UnityEngine;

namespace GameCore {
    // the status icons beside the bar: a child of the board per status id
    public partial class BarEffect {
        public GameObject gameObjectStatusBoard => this.FindOrCreateChild(ref _statusBoard, "statusBoard").gameObject;
        private Transform _statusBoard;

        // blinks the icon of the status a few times if it is shown
        public void BlinkStatusBoard(string statusId) {
            var icon = gameObjectStatusBoard.transform.Find(statusId);
            if (icon == null || !icon.gameObject.activeSelf) return;
            StartCoroutine(Blink(icon.GetComponentsInChildren<Renderer>()));
        }

        private static IEnumerator Blink(Renderer[] renderers) {
            for (var i = 0; i < 6; i++) {
                foreach (var r in renderers) if (r) r.enabled = i % 2 == 1;
                yield return new WaitForSeconds(0.05f);
            }
        }
    }
}
