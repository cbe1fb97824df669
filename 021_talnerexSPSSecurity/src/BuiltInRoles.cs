namespace talnerex.SPS.Security
{
	/// <summary>
	/// Rollen, die das System selbst vergibt. Die Sicherheitskontexte setzen sie als Zahlwert in
	/// Textform, z.B. ((int)BuiltInRoles.BizLayerRole).ToString().
	/// </summary>
	public enum BuiltInRoles
	{
		AnonymousRole = 0,
		Administrators = 1,
		BizLayerRole = 2,
		AllowSystemPickupUpdate = 3
	}
}
