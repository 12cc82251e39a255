/// <summary>
/// Holds elliptic-curve object identifiers as shared static values: four dotted-string constants
/// under one root arc and a set of read-only Oid fields filled by the static constructor. Each
/// field is built from a value returned by Module.a, and many append that value to an earlier
/// field. This forms groups based on EcOidL, EcOidQ, EcOidR, EcOidAm, EcOidAx and EcOidA1. The
/// class is abstract and has only static members, so it cannot itself be instantiated and is used
/// through its members.
/// </summary>
internal abstract class EcOids
{
	/// <summary>
	/// The three constants below each extend this root by one more arc. Being const, their literal
	/// values are copied into any code that references them.
	/// </summary>
	internal const string EcOidRoot = "1.2.840.10045";

	internal const string EcOidPrimeField = "1.2.840.10045.1";

	public const string EcOidSignatures = "1.2.840.10045.4";

	public const string EcOidPublicKeyType = "1.2.840.10045.2";

	/// <summary>
	/// Each of these fields is null until the static constructor runs, and each is assigned exactly
	/// once there.
	/// </summary>
	public static readonly Oid EcOidE;

	public static readonly Oid EcOidF;

	public static readonly Oid EcOidG;

	public static readonly Oid EcOidH;

	public static readonly Oid EcOidI;

	public static readonly Oid EcOidJ;

	public static readonly Oid EcOidK;

	public static readonly Oid EcOidL;

	public static readonly Oid EcOidM;

	public static readonly Oid EcOidN;

	public static readonly Oid EcOidO;

	public static readonly Oid EcOidP;

	public static readonly Oid EcOidQ;

	public static readonly Oid EcOidR;

	public static readonly Oid EcOidS;

	public static readonly Oid EcOidT;

	public static readonly Oid EcOidU;

	public static readonly Oid EcOidV;

	public static readonly Oid EcOidW;

	public static readonly Oid EcOidX;

	public static readonly Oid EcOidY;

	public static readonly Oid EcOidZ;

	public static readonly Oid EcOidAa;

	public static readonly Oid EcOidAb;

	public static readonly Oid EcOidAc;

	public static readonly Oid EcOidAd;

	public static readonly Oid EcOidAe;

	public static readonly Oid EcOidAf;

	public static readonly Oid EcOidAg;

	public static readonly Oid EcOidAh;

	public static readonly Oid EcOidAi;

	public static readonly Oid EcOidAj;

	public static readonly Oid EcOidAk;

	public static readonly Oid EcOidAl;

	public static readonly Oid EcOidAm;

	public static readonly Oid EcOidAn;

	public static readonly Oid EcOidAo;

	public static readonly Oid EcOidAp;

	public static readonly Oid EcOidAq;

	public static readonly Oid EcOidAr;

	public static readonly Oid EcOidAs;

	public static readonly Oid EcOidAt;

	public static readonly Oid EcOidAu;

	public static readonly Oid EcOidAv;

	public static readonly Oid EcOidAw;

	public static readonly Oid EcOidAx;

	public static readonly Oid EcOidAy;

	public static readonly Oid EcOidAz;

	public static readonly Oid EcOidA0;

	public static readonly Oid EcOidA1;

	public static readonly Oid EcOidA2;

	public static readonly Oid EcOidA3;

	public static readonly Oid EcOidA4;

	public static readonly Oid EcOidA5;

	public static readonly Oid EcOidA6;

	public static readonly Oid EcOidA7;

	public static readonly Oid EcOidA8;

	public static readonly Oid EcOidA9;

	/// <summary>
	/// Runs once, before any static field is first used, and assigns the fields in source order.
	/// Every assignment that appends to an earlier field depends on that field already being set
	/// above it.
	/// </summary>
	static EcOids()
	{
		// The same value 3 is passed to every Module.a call below.
		int by = 3;
		EcOidE = new Oid(Module.a("", by));
		EcOidF = new Oid(Module.a("", by));
		EcOidG = new Oid(Module.a("", by));
		EcOidH = new Oid(Module.a("", by));
		EcOidI = new Oid(Module.a("", by));
		EcOidJ = new Oid(Module.a("", by));
		EcOidK = new Oid(Module.a("", by));
		EcOidL = new Oid(Module.a("", by));
		// If this ran before EcOidL was assigned, EcOidL would be null. C# concatenates null as an
		// empty string, so the result would silently be the Module.a value alone instead of
		// raising an error.
		EcOidM = new Oid(EcOidL + Module.a("", by));
		EcOidN = new Oid(EcOidL + Module.a("", by));
		EcOidO = new Oid(EcOidL + Module.a("", by));
		EcOidP = new Oid(EcOidL + Module.a("", by));
		// EcOidQ begins a second group: both EcOidR and EcOidAm extend it, and each of those is
		// then the base of its own run of fields.
		EcOidQ = new Oid(Module.a("", by));
		EcOidR = new Oid(EcOidQ + Module.a("", by));
		// EcOidS through EcOidAl all extend EcOidR, so any change to EcOidR carries into every one
		// of them.
		EcOidS = new Oid(EcOidR + Module.a("", by));
		EcOidT = new Oid(EcOidR + Module.a("", by));
		EcOidU = new Oid(EcOidR + Module.a("", by));
		EcOidV = new Oid(EcOidR + Module.a("", by));
		EcOidW = new Oid(EcOidR + Module.a("", by));
		EcOidX = new Oid(EcOidR + Module.a("", by));
		EcOidY = new Oid(EcOidR + Module.a("", by));
		EcOidZ = new Oid(EcOidR + Module.a("", by));
		EcOidAa = new Oid(EcOidR + Module.a("", by));
		EcOidAb = new Oid(EcOidR + Module.a("", by));
		EcOidAc = new Oid(EcOidR + Module.a("", by));
		EcOidAd = new Oid(EcOidR + Module.a("", by));
		EcOidAe = new Oid(EcOidR + Module.a("", by));
		EcOidAf = new Oid(EcOidR + Module.a("", by));
		EcOidAg = new Oid(EcOidR + Module.a("", by));
		EcOidAh = new Oid(EcOidR + Module.a("", by));
		EcOidAi = new Oid(EcOidR + Module.a("", by));
		EcOidAj = new Oid(EcOidR + Module.a("", by));
		EcOidAk = new Oid(EcOidR + Module.a("", by));
		EcOidAl = new Oid(EcOidR + Module.a("", by));
		// EcOidAm branches from EcOidQ, not from EcOidR; EcOidAn to EcOidAt extend it.
		EcOidAm = new Oid(EcOidQ + Module.a("", by));
		EcOidAn = new Oid(EcOidAm + Module.a("", by));
		EcOidAo = new Oid(EcOidAm + Module.a("", by));
		EcOidAp = new Oid(EcOidAm + Module.a("", by));
		EcOidAq = new Oid(EcOidAm + Module.a("", by));
		EcOidAr = new Oid(EcOidAm + Module.a("", by));
		EcOidAs = new Oid(EcOidAm + Module.a("", by));
		EcOidAt = new Oid(EcOidAm + Module.a("", by));
		// EcOidAu through EcOidAx stand alone, each built directly from a Module.a result.
		EcOidAu = new Oid(Module.a("", by));
		EcOidAv = new Oid(Module.a("", by));
		EcOidAw = new Oid(Module.a("", by));
		EcOidAx = new Oid(Module.a("", by));
		// EcOidAy, EcOidAz and EcOidA0 extend EcOidAx.
		EcOidAy = new Oid(EcOidAx + Module.a("", by));
		EcOidAz = new Oid(EcOidAx + Module.a("", by));
		EcOidA0 = new Oid(EcOidAx + Module.a("", by));
		// EcOidA1 is the base for the last eight fields, EcOidA2 to EcOidA9.
		EcOidA1 = new Oid(Module.a("", by));
		EcOidA2 = new Oid(EcOidA1 + Module.a("", by));
		EcOidA3 = new Oid(EcOidA1 + Module.a("", by));
		EcOidA4 = new Oid(EcOidA1 + Module.a("", by));
		EcOidA5 = new Oid(EcOidA1 + Module.a("", by));
		EcOidA6 = new Oid(EcOidA1 + Module.a("", by));
		EcOidA7 = new Oid(EcOidA1 + Module.a("", by));
		EcOidA8 = new Oid(EcOidA1 + Module.a("", by));
		EcOidA9 = new Oid(EcOidA1 + Module.a("", by));
	}
}
