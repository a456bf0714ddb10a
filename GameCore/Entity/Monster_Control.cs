namespace GameCore
{
    public partial class Monster
    {
        /// <summary>
        /// 出生点设置：保持当前的高度
        /// </summary>
        public (float yOffset, string id) dstConfig => (position.y, id);

        public void Walk(float speed)
        {
            moveSpeed.value = speed;
        }

        public void ClampPositionInStage()
        {
            ClampInStage();
        }

        /// <summary>
        /// 单机游戏，直接设置变量
        /// </summary>
        public void SetVarValueRpc<T>(string varId, T value)
        {
            SetVarValue(varId, value);
        }

        /// <summary>
        /// 按模板buff的id、施加者和持续时间加上buff
        /// </summary>
        public Buff ApplyBuffFromBuff(Buff template, float count)
        {
            if (template == null) return null;
            var buff = AddBuff(template.id, count, template.applier);
            if (buff != null && template.TryGetVar<double>(ConfigIds.field_buffDuration, out var duration))
            {
                buff.buffDuration.value = duration.value;
            }
            return buff;
        }
    }
}
