namespace GameCore
{
    public enum DevelopmentStage
    {
        Develop,
        Playtest,
        Demo,
        Release,
    }

    public enum AppChannelType
    {
    }
}
