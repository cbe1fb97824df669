namespace talnerex.SPS.Security
{
	/// <summary>
	/// Rollen, die das System selbst vergibt. Die Sicherheitskontexte setzen sie als Zahlwert in
	/// Textform, z.B. ((int)BuiltInRoles.BizLayerRole).ToString(); SpsPrincipal keeps each as the
	/// role id that the data layer compares.
	/// </summary>
	public enum BuiltInRoles
	{
		AnonymousRole = 0,
		Administrators = 1,
		BizLayerRole = 2,
		AllowSystemPickupUpdate = 3
	}
}
