namespace CymeNix.Framework
{
    public enum FxPropertySettingCategory
    {
        None,
        Traverse,
        Global,
        User,
        Computer,
        UserComputer
    }
}
