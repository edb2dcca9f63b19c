/// <summary>
/// English option names and prompts of the plane picker (PlaneCommands). Option names are what the
/// picker adds with AddOption and compares with the chosen option's EnglishName.
/// </summary>
internal static class LocalEnglish
{
	internal const string mXY = "XY";
	internal const string mYZ = "YZ";
	internal const string mXZ = "XZ";
	internal const string mPlane = "Plane";
	internal const string mPlanX = "PlanX";
	internal const string mPlanY = "PlanY";
	internal const string mPlanZ = "PlanZ";
	internal const string mGetOriginPromp = "Origin of plane";
}
