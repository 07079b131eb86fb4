namespace ZenneNor.CyleVel.Annotations
{
	using System;

	/// <summary>
	///   Specify what is considered to be used implicitly when marked 
	///   with <see cref="MeansImplicitUseAttribute"/> or <see cref="UsedImplicitlyAttribute"/>.
	/// </summary>
	[Flags]
	public enum ImplicitUseTargetFlags
	{
		Itself = 1,
		
		/// <summary> Members of entity marked with attribute are considered used. </summary>
		Members = 2,
		
		/// <summary> Entity marked with attribute and all its members considered used. </summary>
		Default = Itself,

		WithMembers = Itself | Members | Default
	}
}
