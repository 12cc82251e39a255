namespace BrateNix.Ellipter.UI
{
	using System;

	/// <summary>
	/// An Ellipter project (.ell): keys, serial settings and the serials log, stored as XML.
	/// </summary>
	public class ProjectData
	{
		public KeyStrength? KeyStrength { get; set; }
		public string PrivateKey { get; set; }
		public string PublicKey { get; set; }
		public long StartFromID { get; set; }
		public int SerialsToGenerate { get; set; }
		public string ProductInfo { get; set; }
		public int DelimitEvery { get; set; }
		public string[] Serials { get; set; }
		public string SerialToValidate { get; set; }
		public bool Expires { get; set; }
		public DateTime ExpirationDate { get; set; }
	}
}
