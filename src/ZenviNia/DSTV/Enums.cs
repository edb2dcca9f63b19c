/*
 * Enumerations for a structural model: action categories, cross-section shapes, element kinds,
 * coordinate-system and direction tags for element and nodal actions, and substructure kinds. Each
 * member's value is its position, starting at 0.
 */
namespace ZenviNia.DSTV
{
    public enum ActionTypeEnum
    {
        IMPERFECTION,
        PERMANENT,
        VARIABLE,
        EXTRAORDINARY,
    }

    public enum ActionVerfEnum
    {
        E_TH_I_O,
        E_TH_II_O,
        P_TH_I_O,
        P_TH_II_O,
    }

    public enum Cross_SectionTypeEnum
    {
        I,
        L,
        U,
        B,
        RU,
        RO,
        M,
        C,
        T,
        Z,
        KA,
        KQ,
        CCS,
        PL1,
        PL2,
        SO,
        CSE,
    }

    public enum ElementTypeEnum
    {
        BEAM,
        TRUSS,
        CABLE,
        TENSION,
        COMPRESSION,
        ZERO,
        EULER,
    }

    public enum Element_ActionKSEnum
    {
        WCS,
        WCS_ECS,
        SCS,
        SCS_ECS,
        ECS,
        CYS,
    }

    public enum Element_ActionRIEnum
    {
        UX,
        UY,
        UZ,
        MX,
        MY,
        MZ,
        MW,
    }

    public enum Element_ActionTypeEnum
    {
        FORCE,
        TEMPERATURE,
        IMPERFECTION,
    }

    /// <summary>
    /// Values differ from Element_ActionKSEnum: SCS is 1 here but 2 there, so converting between
    /// the two must go by name, not number.
    /// </summary>
    public enum Nodal_ActionKSEnum
    {
        WCS,
        SCS,
    }

    public enum Nodal_ActionRIEnum
    {
        UX,
        UY,
        UZ,
        MX,
        MY,
        MZ,
        MW,
    }

    public enum Nodal_ActionTypeEnum
    {
        FORCE,
        DISPLACEMENT,
    }

    public enum SubStructureTypeEnum
    {
        TWO_DIM,
        THREE_DIM,
        BEAM_GRID,
        CONT_BEAM,
    }
}
