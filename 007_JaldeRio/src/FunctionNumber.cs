namespace JaldeRio
{
	/// <summary>
	/// Has no members.
	/// </summary>
	internal class FunctionNumber
	{
	}
}
