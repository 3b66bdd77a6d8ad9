namespace AspNet5LicenseGenerator.License
{
	/// <summary>
	/// Unknown is first, so it is the default (zero) value of this enum.
	/// </summary>
	internal enum ProductStatus
	{
		Unknown,
		Expired,
		TrialExpired,
		Trail,
		Product,
	}
}
