namespace BrateNix.Ellipter
{
	/// <summary>
	/// The machine identifiers that can make up a machine ID.
	/// </summary>
	public enum MachineInfo
	{
		ProcessorId,
		Memory,
		HddSerial,
		HddCapacity,
		NetworkMac,
		/// <summary>Mainboard serial number</summary>
		Billing,
		BiosVersion,
		MachineName,
		DomainName,
		UserName,
		UserSid,
		MachineSid
	}
}
