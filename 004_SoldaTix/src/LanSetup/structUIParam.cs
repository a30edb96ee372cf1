namespace SoldaTix.LanSetup
{
	/// <summary>
	/// Struct containing convenience fields for UI change commands to access.
	/// </summary>
	internal struct structUIParam
	{
		/// <summary>
		/// Both address fields exist whatever this flag holds. A default instance has null strings
		/// and false flags.
		/// </summary>
		public bool IsDhcpMode;
		public string DhcpIpAddress;
		public string FixedIpAddress;
		public string SubnetMask;
		public string DefaultGateway;
		public string TcpNumber;
		public string UdpNumber;
		public string SnmpCommunity;
		public string EthPhysicalLanSpeed;
		public string LinkDownTimeout;
		public string TcpIdleTimeout;

		/// <summary>
		/// Each trap flag pairs with the address and community fields that follow it.
		/// </summary>
		public bool IsSnmpTrap1;
		public string TrapIpAddress1;
		public string TrapCommunity1;
		public bool IsSnmpTrap2;
		public string TrapIpAddress2;
		public string TrapCommunity2;
	}
}
