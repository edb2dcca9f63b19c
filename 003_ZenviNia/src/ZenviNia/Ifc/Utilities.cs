namespace ZenviNia.Ifc
{
}
