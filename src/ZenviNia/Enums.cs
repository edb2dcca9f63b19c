/*
 * Small shared enumerations: a yes/no choice, the three axes and a version list.
 */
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

    /// <summary>
    /// None comes first with value 0, so an unset field reads None.
    /// </summary>
    public enum KarambaVersion
    {
        None,
        v1_0,
        v1_1,
        v1_2,
        v1_3_0,
        v1_3_1,
        v1_3_2,
        v1_3_3,
        v1_15,
        v2_0_0,
        v2_1,
        v2_2,
        v2_3,
        v3_0,
        v3_1,
    }
}

// Imported by valroLix_KarambaOven.cs; it holds no types.
namespace ZenviNia.Serial
{
}
