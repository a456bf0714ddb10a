namespace GameCore
{
    /// <summary>
    /// 用作模板的buff：记下id和施加者，由ApplyBuffFromBuff加到角色身上
    /// </summary>
    public partial class Buff
    {
        public Buff()
        {
        }

        public Buff(Stage stage, Character applier)
        {
            this.applier = applier;
        }

        public void SetConfigId(string configId)
        {
            id = configId;
        }

        public ICharacter runtimeApplier => applier;

        public Entity parameters => this;

        public double hp => GetVarValueNumber(ConfigIds.field_maxHp);

        public FieldScript fieldScript => config?.fieldScript;
    }
}
