/*
 * Shows a single used item. SetItem puts the same item into the slot and into the ghost slot
 * beneath it. SetMessage sets the description text. The object destroys itself when its
 * PlayableDirector stops.
 */
namespace GameCore
{
    using TMPro;
    using UnityEngine;
    using UnityEngine.Playables;

    public class UIUseItem : AgsBehaviour
    {
        private UIInventorySlot _uiSlot;
        public UIInventorySlot uiSlot => this.FindChildOrAddComponent(ref _uiSlot);
        private UIInventorySlot _uiSlotGhost;
        public UIInventorySlot uiSlotGhost => uiSlot.FindChildOrAddComponent(ref _uiSlotGhost);
        private TMP_Text _descriptionText;
        public TMP_Text descriptionText => this.FindChild(ref _descriptionText);
        private PlayableDirector _director;
        public PlayableDirector director => this.GetComponent(ref _director);
        public void SetItem(Item item)
        {
            uiSlot.SetItem(item);
            uiSlotGhost.SetItem(item);
        }
        public void SetMessage(string v)
        {
            descriptionText.SetText(v);
        }
        void Awake()
        {
            // The handler ignores the director argument; any stop, whether at the end of playback
            // or an explicit one, destroys the object.
            director.stopped += _ => this.DestroyGameObject();
        }
    }
}
