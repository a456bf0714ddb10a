/*
 * Shows a player character's HP and MP bars and a stat panel, and keeps them in step with that
 * character by subscribing to its change events. SetCharacter and OnEnable both go through
 * ReListen, which first runs the stored remover delegate and then, if a character is set, hooks
 * HP, MP, inventory and buff events to refresh actions and hands the character to the stat panel.
 * OnDisable runs the same combined remover.
 */
using System;

namespace GameCore
{
    public class UIHudStatPanel : AgsBehaviour
    {
        UIBar _hpBar;
        public UIBar hpBar => this.FindChildOrAddComponent(ref _hpBar, "hpBar");
        UIBar _mpBar;
        public UIBar mpBar => this.FindChildOrAddComponent(ref _mpBar, "mpBar");
        UIStatPanel _statPanel;
        public UIStatPanel statPanel => this.FindChildOrAddComponent(ref _statPanel, "statPanel");
        /// <summary>
        /// Forces the stat panel active and marks the MP bar with isJar; the HP bar keeps its
        /// defaults.
        /// </summary>
        void Awake()
        {
            statPanel.SetActive(true);
            mpBar.isJar = true;
        }
        public bool allowText
        {
            get => statPanel?.allowText ?? false;
            set
            {
                if (statPanel) statPanel.allowText = value;
            }
        }
        PlayerCharacter character;
        public void SetCharacter(PlayerCharacter character)
        {
            this.character = character;
            ReListen();
        }
        Action eventRemover;
        void OnEnable()
        {
            ReListen();
        }
        void OnDisable()
        {
            eventRemover?.Invoke();
        }
        void ReListen()
        {
            // Runs the removers collected by earlier calls before subscribing again, so calling
            // ReListen twice does not add a second set of listeners.
            eventRemover?.Invoke();
            if (character == null) return;
            // Each bar refreshes when either the current or the max value changes; bars pass 1 as
            // delayFrameCount, while the inventory and buff refreshes pass 15.
            _ListenEventsForUI(UIHp, 1, character.hp.onChanged, character.maxHp.onChanged);
            _ListenEventsForUI(UIMp, 1, character.mp.onChanged, character.maxMp.onChanged);
            _ListenEventsForUI(() => statPanel?.RefreshItems(), 15, character.inventoryOrCreate.onChanged);
            _ListenEventsForUI(() => statPanel?.RefreshBuffs(), 15, character.onBuffsChanged);
            statPanel?.Setup(character);
        }
        void _ListenEventsForUI(Action action, int delayFrameCount, params AgsActionBase[] evts)
        {
            // Each subscription's remover is chained onto eventRemover with +=, so one Invoke runs
            // them all.
            eventRemover += AgsUtil.ListenEventsForUI(this, action, delayFrameCount, evts).remover;
        }
        void UIHp()
        {
            if (character == null) return;
            // A missing hp value is drawn as 0 against maxHp.
            hpBar?.SetValue(character?.hp?.value ?? 0, character?.maxHp);
        }
        void UIMp()
        {
            if (character == null) return;
            mpBar?.SetValue(character?.mp?.value ?? 0, character?.maxMp);
        }
        void UIInventory() => statPanel?.RefreshItems();
        void UIBuffs() => statPanel?.RefreshBuffs();
    }
}
