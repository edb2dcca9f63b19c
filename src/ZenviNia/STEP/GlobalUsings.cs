// ReleaseVersion is declared in ZenviNia.STEP (IfcFace.cs names it so), while many files name it
// without `using ZenviNia.STEP;`: one project-wide alias serves both.
global using ReleaseVersion = ZenviNia.STEP.ReleaseVersion;
