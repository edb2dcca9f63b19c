namespace ZenviNia
{
    public enum ACCEPT
    {
        YES,
        NO,
    }

    public enum AXIS
    {
        X,
        Y,
        Z,
    }

    public enum KarambaVersion
    {
        None,
        v1_3_0,
        v1_3_1,
        v1_3_2,
        v1_3_3,
        v2_0_0,
        v2_2,
        v3_0,
        v3_1,
    }
}
