namespace GameCore
{
    /// <summary>
    /// 角色（造成伤害、施加buff的一方）
    /// </summary>
    public interface ICharacter
    {
    }
}
