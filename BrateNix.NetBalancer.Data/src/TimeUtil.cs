/*
 * Converts between DateTime and Unix seconds, and reduces text to a lower-case form without a
 * fixed set of accented letters so that search words can be matched against it. WordsMatch and
 * NormalizeText both run text through RemoveDiacritics and then ToLower, so either one reaches the
 * same normalized form. RunWhenAsync passes its condition and body to AsyncHelpers.CheckThenRun,
 * which defers both until the returned async is started. The four nested union types carry only an
 * integer tag. Each case is a shared static instance, and equality, hashing and ordering all work
 * on that tag.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Unit = Microsoft.FSharp.Core.Unit;

[CompilationMapping(SourceConstructFlags.Module)]
public static partial class TimeUtil
{
	/// <summary>
	/// Converts the time to UTC first, so a Local or Unspecified DateTime is shifted by the
	/// machine's offset before the epoch is subtracted. Convert.ToInt64 rounds the fractional
	/// seconds to the nearest whole number, with halves going to even, instead of truncating. For
	/// example, 1970-01-01 00:01:00.4 UTC gives 60, and 00:00:02.5 UTC gives 2.
	/// </summary>
	public static long ToUnix(DateTime time)
	{
		// The epoch is marked Utc so that subtracting it from the converted time gives real
		// elapsed seconds.
		DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		TimeSpan elapsed = time.ToUniversalTime() - epoch;
		return Convert.ToInt64(elapsed.TotalSeconds);
	}

	/// <summary>
	/// Reverses ToUnix. It adds the seconds to the UTC epoch and then converts the result to the
	/// machine's local time, so the returned value has Kind Local. ToUnix(FromUnixSeconds(60))
	/// yields 60 again.
	/// </summary>
	public static DateTime FromUnixSeconds(long seconds)
	{
		DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		DateTime utc = epoch.AddSeconds((double)seconds);
		return utc.ToLocalTime();
	}

	/// <summary>
	/// Turns null, empty and whitespace-only strings into null and returns any other string
	/// unchanged. For example, "  " becomes null and " a " stays " a ".
	/// </summary>
	internal static string NullIfBlank(string text)
	{
		if (IsBlank(text))
		{
			return null;
		}
		return text;
	}

	/// <summary>
	/// Maps each listed accented letter to its plain Latin letter and keeps the case, so 'Ș'
	/// becomes 'S' and 'ț' becomes 't'. Any character not in the chain, such as 'é', is left as it
	/// is. The text is copied into a StringBuilder, and every ReplaceChar call changes that same
	/// builder in place and returns it. That is why the calls can be nested and the final builder
	/// holds every replacement.
	/// </summary>
	public static string RemoveDiacritics(string text)
	{
		StringBuilder builder = ToBuilder(text);
		StringBuilder replaced = ReplaceChar(ReplaceChar(ReplaceChar(ReplaceChar(ReplaceChar(ReplaceChar(ReplaceChar(ReplaceChar(ReplaceChar(ReplaceChar(ReplaceChar(ReplaceChar(ReplaceChar(ReplaceChar(ReplaceChar(ReplaceChar(builder, 'ă', 'a'), 'ă', 'a'), 'î', 'i'), 'ş', 's'), 'ș', 's'), 'ţ', 't'), 'ț', 't'), 'â', 'a'), 'Ă', 'A'), 'Ă', 'A'), 'Î', 'I'), 'Ş', 'S'), 'Ș', 'S'), 'Ţ', 'T'), 'Ț', 'T'), 'Â', 'A');
		return replaced.ToString();
	}

	/// <summary>
	/// Removes diacritics before lowercasing, with culture-invariant casing, so the same input
	/// gives the same key on any machine locale. For example, "Ștefan" becomes "stefan".
	/// </summary>
	public static string NormalizeText(string text)
	{
		return ToLower(RemoveDiacritics(text));
	}

	/// <summary>
	/// When the text is blank, the result depends only on whether the search is blank as well: two
	/// blank strings match, and a non-blank search never matches blank text. Otherwise both strings
	/// are normalized the same way as NormalizeText, and the search is split into words on spaces
	/// and newlines only. Every word must pass the predicate built from the normalized text. Tabs
	/// are not separators, and a search with no words passes because ForAll is true for an empty
	/// array.
	/// </summary>
	[CompilationArgumentCounts(new int[] { 1, 1 })]
	public static bool WordsMatch(string text, string search)
	{
		if (IsBlank(text))
		{
			return IsBlank(search);
		}
		string normalizedText = ToLower(RemoveDiacritics(text));
		string normalizedSearch = ToLower(RemoveDiacritics(search));
		// For example, text "Ștefan Cel Mare" and search "cel  stefan" give the text "stefan cel
		// mare" and the words ["cel", "stefan"]. The doubled space yields no empty word because
		// RemoveEmptyEntries drops it.
		return ArrayModule.ForAll<string>(new ContainsFilter(normalizedText), SplitText(normalizedSearch, new string[] { " ", "\n" }, StringSplitOptions.RemoveEmptyEntries));
	}

	/// <summary>
	/// The builder argument is not read; only the condition and the body are passed on to
	/// CheckThenRun.
	/// </summary>
	[CompilationArgumentCounts(new int[] { 1, 2 })]
	public static FSharpAsync<Unit> RunWhenAsync(FSharpAsyncBuilder builder, FSharpFunc<Unit, FSharpAsync<bool>> condition, FSharpAsync<Unit> body)
	{
		return AsyncHelpers.CheckThenRun(condition, body);
	}

	internal static bool IsBlank(string text)
	{
		// Treats null, "" and strings made only of whitespace the same way. IsBlank is the single
		// blank test that NullIfBlank and WordsMatch both rely on.
		return string.IsNullOrWhiteSpace(text);
	}

	internal static StringBuilder ToBuilder(string text)
	{
		return new StringBuilder(text);
	}

	/// <summary>
	/// StringBuilder.Replace changes the builder in place and returns that same instance. Chained
	/// calls therefore build on one another instead of on copies.
	/// </summary>
	internal static StringBuilder ReplaceChar(StringBuilder builder, char oldChar, char newChar)
	{
		return builder.Replace(oldChar, newChar);
	}

	internal static string ToLower(string text)
	{
		// Invariant lowercasing keeps results independent of the current culture, for example the
		// Turkish dotted and dotless i.
		return text.ToLowerInvariant();
	}

	/// <summary>
	/// Splits on whole separator strings. With RemoveEmptyEntries, runs of separators and any
	/// leading or trailing separators produce no empty elements.
	/// </summary>
	internal static string[] SplitText(string text, string[] separators, StringSplitOptions options)
	{
		return text.Split(separators, options);
	}

	/// <summary>
	/// A time-resolution choice with seven cases. Each case is a single shared instance selected by
	/// its tag, running from 0 for Seconds to 6 for Years, and the tag order is also the sort
	/// order.
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[DebuggerDisplay("{DebugDisplay(),nq}")]
	[CompilationMapping(SourceConstructFlags.SumType)]
	public sealed class Resolution : IStructuralEquatable, IComparable, IStructuralComparable, IEquatable<Resolution>, IComparable<Resolution>
	{
		/// <summary>
		/// The case number, 0 to 6. It is set only by the constructor and is the only state used
		/// for equality, hashing and comparison.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal readonly int _tag;

		/// <summary>
		/// The shared Seconds instance. The public Seconds property always returns this same
		/// object, so reference equality also holds between two Seconds values.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly Resolution _unique_Seconds = new Resolution(0);

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly Resolution _unique_Minutes = new Resolution(1);

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly Resolution _unique_Hours = new Resolution(2);

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly Resolution _unique_Days = new Resolution(3);

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly Resolution _unique_Weeks = new Resolution(4);

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly Resolution _unique_Months = new Resolution(5);

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly Resolution _unique_Years = new Resolution(6);

		/// <summary>
		/// Internal, so outside code gets instances only through the static case properties, and
		/// tags stay within 0 to 6.
		/// </summary>
		[DebuggerNonUserCode]
		internal Resolution(int tag)
		{
			_tag = tag;
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public static Resolution Seconds
		{
			[CompilationMapping(SourceConstructFlags.UnionCase, 0)]
			get { return _unique_Seconds; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public bool IsSeconds
		{
			[DebuggerNonUserCode]
			get { return Tag == 0; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public static Resolution Minutes
		{
			[CompilationMapping(SourceConstructFlags.UnionCase, 1)]
			get { return _unique_Minutes; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public bool IsMinutes
		{
			[DebuggerNonUserCode]
			get { return Tag == 1; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public static Resolution Hours
		{
			[CompilationMapping(SourceConstructFlags.UnionCase, 2)]
			get { return _unique_Hours; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public bool IsHours
		{
			[DebuggerNonUserCode]
			get { return Tag == 2; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public static Resolution Days
		{
			[CompilationMapping(SourceConstructFlags.UnionCase, 3)]
			get { return _unique_Days; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public bool IsDays
		{
			[DebuggerNonUserCode]
			get { return Tag == 3; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public static Resolution Weeks
		{
			[CompilationMapping(SourceConstructFlags.UnionCase, 4)]
			get { return _unique_Weeks; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public bool IsWeeks
		{
			[DebuggerNonUserCode]
			get { return Tag == 4; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public static Resolution Months
		{
			[CompilationMapping(SourceConstructFlags.UnionCase, 5)]
			get { return _unique_Months; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public bool IsMonths
		{
			[DebuggerNonUserCode]
			get { return Tag == 5; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public static Resolution Years
		{
			[CompilationMapping(SourceConstructFlags.UnionCase, 6)]
			get { return _unique_Years; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public bool IsYears
		{
			[DebuggerNonUserCode]
			get { return Tag == 6; }
		}

		/// <summary>
		/// The case number that the Is* properties test against. For example, Hours.Tag is 2, so
		/// IsHours is true only for that instance.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public int Tag
		{
			[DebuggerNonUserCode]
			get { return _tag; }
		}

		/// <summary>
		/// Gives the debugger view of the value by formatting it with F# %A, as declared in the
		/// DebuggerDisplay attribute.
		/// </summary>
		[SpecialName]
		[DebuggerNonUserCode]
		internal object DebugDisplay()
		{
			return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Resolution, string>>(new PrintfFormat<FSharpFunc<Resolution, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
		}

		/// <summary>
		/// Formats with the F# %A specifier, which prints the case name.
		/// </summary>
		public override string ToString()
		{
			return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Resolution, string>>(new PrintfFormat<FSharpFunc<Resolution, string>, Unit, string, string, Resolution>("%+A")).Invoke(this);
		}

		/// <summary>
		/// Orders by tag difference, so Seconds sorts before Minutes and Years sorts last.
		/// Minutes.CompareTo(Days) gives 1 - 3 = -2. A null argument sorts below any instance, so
		/// the method returns 1. Only the sign is meaningful, not the size.
		/// </summary>
		public int CompareTo(Resolution obj)
		{
			if (this != null)
			{
				if (obj != null)
				{
					int thisTag = _tag;
					int otherTag = obj._tag;
					if (thisTag == otherTag)
					{
						return 0;
					}
					return thisTag - otherTag;
				}
				return 1;
			}
			if (obj != null)
			{
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// The cast throws InvalidCastException when the object is not a Resolution. A null
		/// argument passes the cast and is handled like the typed overload handles null.
		/// </summary>
		public int CompareTo(object obj)
		{
			return CompareTo((Resolution)obj);
		}

		/// <summary>
		/// Ignores the comparer, because the tag alone decides the order. The result matches
		/// CompareTo(Resolution) for every input.
		/// </summary>
		public int CompareTo(object obj, IComparer comp)
		{
			Resolution other = (Resolution)obj;
			if (this != null)
			{
				if ((Resolution)obj != null)
				{
					int thisTag = _tag;
					int otherTag = other._tag;
					if (thisTag == otherTag)
					{
						return 0;
					}
					return thisTag - otherTag;
				}
				return 1;
			}
			if ((Resolution)obj != null)
			{
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// The hash is the tag itself, so values hash to 0 through 6. Equal cases always get equal
		/// hashes.
		/// </summary>
		public int GetHashCode(IEqualityComparer comp)
		{
			if (this != null)
			{
				return _tag;
			}
			return 0;
		}

		public sealed override int GetHashCode()
		{
			return GetHashCode(GetComparer());
		}

		/// <summary>
		/// Returns false for null or for an object of another type. Otherwise it compares tags,
		/// with the same result as Equals(Resolution).
		/// </summary>
		public bool Equals(object obj, IEqualityComparer comp)
		{
			if (this != null)
			{
				Resolution other = obj as Resolution;
				if (other != null)
				{
					int thisTag = _tag;
					int otherTag = other._tag;
					return thisTag == otherTag;
				}
				return false;
			}
			return !(obj != null);
		}

		public bool Equals(Resolution obj)
		{
			if (this != null)
			{
				if (obj != null)
				{
					int thisTag = _tag;
					int otherTag = obj._tag;
					return thisTag == otherTag;
				}
				return false;
			}
			return !(obj != null);
		}

		/// <summary>
		/// Uses "as" rather than a cast, so a wrong type or null returns false instead of throwing.
		/// </summary>
		public sealed override bool Equals(object obj)
		{
			Resolution other = obj as Resolution;
			if (other != null)
			{
				return Equals(other);
			}
			return false;
		}

		/// <summary>
		/// Only GetHashCode() uses this comparer, and GetHashCode(IEqualityComparer) ignores it.
		/// </summary>
		internal static IEqualityComparer GetComparer()
		{
			return LanguagePrimitives.GenericEqualityComparer;
		}
	}

	/// <summary>
	/// A three-case choice of how detail rows are grouped: ByExecutable (0), ByIp (1) or ByProtocol
	/// (2). It uses the same tag-only equality, hashing and ordering as Resolution.
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[DebuggerDisplay("{DebugDisplay(),nq}")]
	[CompilationMapping(SourceConstructFlags.SumType)]
	public sealed class DetailsGrouping : IStructuralEquatable, IComparable, IStructuralComparable, IEquatable<DetailsGrouping>, IComparable<DetailsGrouping>
	{
		/// <summary>
		/// The case number, 0 to 2, and the only data consulted by Equals, GetHashCode and
		/// CompareTo.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal readonly int _tag;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly DetailsGrouping _unique_ByExecutable = new DetailsGrouping(0);

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly DetailsGrouping _unique_ByIp = new DetailsGrouping(1);

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly DetailsGrouping _unique_ByProtocol = new DetailsGrouping(2);

		/// <summary>
		/// Internal construction limits instances to the three shared static cases.
		/// </summary>
		[DebuggerNonUserCode]
		internal DetailsGrouping(int tag)
		{
			_tag = tag;
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public static DetailsGrouping ByExecutable
		{
			[CompilationMapping(SourceConstructFlags.UnionCase, 0)]
			get { return _unique_ByExecutable; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public bool IsByExecutable
		{
			[DebuggerNonUserCode]
			get { return Tag == 0; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public static DetailsGrouping ByIp
		{
			[CompilationMapping(SourceConstructFlags.UnionCase, 1)]
			get { return _unique_ByIp; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public bool IsByIp
		{
			[DebuggerNonUserCode]
			get { return Tag == 1; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public static DetailsGrouping ByProtocol
		{
			[CompilationMapping(SourceConstructFlags.UnionCase, 2)]
			get { return _unique_ByProtocol; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public bool IsByProtocol
		{
			[DebuggerNonUserCode]
			get { return Tag == 2; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public int Tag
		{
			[DebuggerNonUserCode]
			get { return _tag; }
		}

		[SpecialName]
		[DebuggerNonUserCode]
		internal object DebugDisplay()
		{
			return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DetailsGrouping, string>>(new PrintfFormat<FSharpFunc<DetailsGrouping, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
		}

		public override string ToString()
		{
			return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DetailsGrouping, string>>(new PrintfFormat<FSharpFunc<DetailsGrouping, string>, Unit, string, string, DetailsGrouping>("%+A")).Invoke(this);
		}

		/// <summary>
		/// Orders by tag: ByExecutable before ByIp before ByProtocol.
		/// ByProtocol.CompareTo(ByExecutable) gives 2. A null argument returns 1.
		/// </summary>
		public int CompareTo(DetailsGrouping obj)
		{
			if (this != null)
			{
				if (obj != null)
				{
					int thisTag = _tag;
					int otherTag = obj._tag;
					if (thisTag == otherTag)
					{
						return 0;
					}
					return thisTag - otherTag;
				}
				return 1;
			}
			if (obj != null)
			{
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// Throws InvalidCastException when the object is not a DetailsGrouping.
		/// </summary>
		public int CompareTo(object obj)
		{
			return CompareTo((DetailsGrouping)obj);
		}

		public int CompareTo(object obj, IComparer comp)
		{
			DetailsGrouping other = (DetailsGrouping)obj;
			if (this != null)
			{
				if ((DetailsGrouping)obj != null)
				{
					int thisTag = _tag;
					int otherTag = other._tag;
					if (thisTag == otherTag)
					{
						return 0;
					}
					return thisTag - otherTag;
				}
				return 1;
			}
			if ((DetailsGrouping)obj != null)
			{
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// The hash equals the tag, from 0 to 2.
		/// </summary>
		public int GetHashCode(IEqualityComparer comp)
		{
			if (this != null)
			{
				return _tag;
			}
			return 0;
		}

		public sealed override int GetHashCode()
		{
			return GetHashCode(GetComparer());
		}

		/// <summary>
		/// Matches by tag only, and gives false for null or for a different type.
		/// </summary>
		public bool Equals(object obj, IEqualityComparer comp)
		{
			if (this != null)
			{
				DetailsGrouping other = obj as DetailsGrouping;
				if (other != null)
				{
					int thisTag = _tag;
					int otherTag = other._tag;
					return thisTag == otherTag;
				}
				return false;
			}
			return !(obj != null);
		}

		public bool Equals(DetailsGrouping obj)
		{
			if (this != null)
			{
				if (obj != null)
				{
					int thisTag = _tag;
					int otherTag = obj._tag;
					return thisTag == otherTag;
				}
				return false;
			}
			return !(obj != null);
		}

		/// <summary>
		/// A safe "as" cast keeps this from throwing on foreign objects.
		/// </summary>
		public sealed override bool Equals(object obj)
		{
			DetailsGrouping other = obj as DetailsGrouping;
			if (other != null)
			{
				return Equals(other);
			}
			return false;
		}

		internal static IEqualityComparer GetComparer()
		{
			return LanguagePrimitives.GenericEqualityComparer;
		}
	}

	/// <summary>
	/// A four-case choice of which ranking to show: TopApps (0), TopIps (1), TopProtocols (2) or
	/// TopCountries (3). Each case is one shared instance that is compared by tag.
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[DebuggerDisplay("{DebugDisplay(),nq}")]
	[CompilationMapping(SourceConstructFlags.SumType)]
	public sealed class TopCategory : IStructuralEquatable, IComparable, IStructuralComparable, IEquatable<TopCategory>, IComparable<TopCategory>
	{
		/// <summary>
		/// The case number, 0 to 3, and the whole of the value's state.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal readonly int _tag;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly TopCategory _unique_TopApps = new TopCategory(0);

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly TopCategory _unique_TopIps = new TopCategory(1);

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly TopCategory _unique_TopProtocols = new TopCategory(2);

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly TopCategory _unique_TopCountries = new TopCategory(3);

		/// <summary>
		/// Internal, so callers reuse the four static instances instead of creating new ones.
		/// </summary>
		[DebuggerNonUserCode]
		internal TopCategory(int tag)
		{
			_tag = tag;
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public static TopCategory TopApps
		{
			[CompilationMapping(SourceConstructFlags.UnionCase, 0)]
			get { return _unique_TopApps; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public bool IsTopApps
		{
			[DebuggerNonUserCode]
			get { return Tag == 0; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public static TopCategory TopIps
		{
			[CompilationMapping(SourceConstructFlags.UnionCase, 1)]
			get { return _unique_TopIps; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public bool IsTopIps
		{
			[DebuggerNonUserCode]
			get { return Tag == 1; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public static TopCategory TopProtocols
		{
			[CompilationMapping(SourceConstructFlags.UnionCase, 2)]
			get { return _unique_TopProtocols; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public bool IsTopProtocols
		{
			[DebuggerNonUserCode]
			get { return Tag == 2; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public static TopCategory TopCountries
		{
			[CompilationMapping(SourceConstructFlags.UnionCase, 3)]
			get { return _unique_TopCountries; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public bool IsTopCountries
		{
			[DebuggerNonUserCode]
			get { return Tag == 3; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public int Tag
		{
			[DebuggerNonUserCode]
			get { return _tag; }
		}

		[SpecialName]
		[DebuggerNonUserCode]
		internal object DebugDisplay()
		{
			return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TopCategory, string>>(new PrintfFormat<FSharpFunc<TopCategory, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
		}

		public override string ToString()
		{
			return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TopCategory, string>>(new PrintfFormat<FSharpFunc<TopCategory, string>, Unit, string, string, TopCategory>("%+A")).Invoke(this);
		}

		/// <summary>
		/// Orders by tag difference. TopApps.CompareTo(TopCountries) gives 0 - 3 = -3, and a null
		/// argument gives 1.
		/// </summary>
		public int CompareTo(TopCategory obj)
		{
			if (this != null)
			{
				if (obj != null)
				{
					int thisTag = _tag;
					int otherTag = obj._tag;
					if (thisTag == otherTag)
					{
						return 0;
					}
					return thisTag - otherTag;
				}
				return 1;
			}
			if (obj != null)
			{
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// A value that is not a TopCategory makes the cast throw InvalidCastException.
		/// </summary>
		public int CompareTo(object obj)
		{
			return CompareTo((TopCategory)obj);
		}

		public int CompareTo(object obj, IComparer comp)
		{
			TopCategory other = (TopCategory)obj;
			if (this != null)
			{
				if ((TopCategory)obj != null)
				{
					int thisTag = _tag;
					int otherTag = other._tag;
					if (thisTag == otherTag)
					{
						return 0;
					}
					return thisTag - otherTag;
				}
				return 1;
			}
			if ((TopCategory)obj != null)
			{
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// Returns the tag, 0 to 3, as the hash.
		/// </summary>
		public int GetHashCode(IEqualityComparer comp)
		{
			if (this != null)
			{
				return _tag;
			}
			return 0;
		}

		public sealed override int GetHashCode()
		{
			return GetHashCode(GetComparer());
		}

		/// <summary>
		/// True only for another TopCategory with the same tag.
		/// </summary>
		public bool Equals(object obj, IEqualityComparer comp)
		{
			if (this != null)
			{
				TopCategory other = obj as TopCategory;
				if (other != null)
				{
					int thisTag = _tag;
					int otherTag = other._tag;
					return thisTag == otherTag;
				}
				return false;
			}
			return !(obj != null);
		}

		public bool Equals(TopCategory obj)
		{
			if (this != null)
			{
				if (obj != null)
				{
					int thisTag = _tag;
					int otherTag = obj._tag;
					return thisTag == otherTag;
				}
				return false;
			}
			return !(obj != null);
		}

		/// <summary>
		/// Null or a foreign type yields false through the "as" cast.
		/// </summary>
		public sealed override bool Equals(object obj)
		{
			TopCategory other = obj as TopCategory;
			if (other != null)
			{
				return Equals(other);
			}
			return false;
		}

		internal static IEqualityComparer GetComparer()
		{
			return LanguagePrimitives.GenericEqualityComparer;
		}
	}

	/// <summary>
	/// A five-case kind of telemetry record, with tags from ServiceEvent (0) to Error (4). Values
	/// compare, hash and sort by tag, just like the other unions here.
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[DebuggerDisplay("{DebugDisplay(),nq}")]
	[CompilationMapping(SourceConstructFlags.SumType)]
	public sealed class TelemetryType : IStructuralEquatable, IComparable, IStructuralComparable, IEquatable<TelemetryType>, IComparable<TelemetryType>
	{
		/// <summary>
		/// The case number, 0 to 4, and the only field used by the equality and ordering members.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal readonly int _tag;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly TelemetryType _unique_ServiceEvent = new TelemetryType(0);

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly TelemetryType _unique_UiEvent = new TelemetryType(1);

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly TelemetryType _unique_UserAction = new TelemetryType(2);

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly TelemetryType _unique_Settings = new TelemetryType(3);

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly TelemetryType _unique_Error = new TelemetryType(4);

		/// <summary>
		/// Internal, so the five static instances are the only values.
		/// </summary>
		[DebuggerNonUserCode]
		internal TelemetryType(int tag)
		{
			_tag = tag;
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public static TelemetryType ServiceEvent
		{
			[CompilationMapping(SourceConstructFlags.UnionCase, 0)]
			get { return _unique_ServiceEvent; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public bool IsServiceEvent
		{
			[DebuggerNonUserCode]
			get { return Tag == 0; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public static TelemetryType UiEvent
		{
			[CompilationMapping(SourceConstructFlags.UnionCase, 1)]
			get { return _unique_UiEvent; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public bool IsUiEvent
		{
			[DebuggerNonUserCode]
			get { return Tag == 1; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public static TelemetryType UserAction
		{
			[CompilationMapping(SourceConstructFlags.UnionCase, 2)]
			get { return _unique_UserAction; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public bool IsUserAction
		{
			[DebuggerNonUserCode]
			get { return Tag == 2; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public static TelemetryType Settings
		{
			[CompilationMapping(SourceConstructFlags.UnionCase, 3)]
			get { return _unique_Settings; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public bool IsSettings
		{
			[DebuggerNonUserCode]
			get { return Tag == 3; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public static TelemetryType Error
		{
			[CompilationMapping(SourceConstructFlags.UnionCase, 4)]
			get { return _unique_Error; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public bool IsError
		{
			[DebuggerNonUserCode]
			get { return Tag == 4; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerNonUserCode]
		public int Tag
		{
			[DebuggerNonUserCode]
			get { return _tag; }
		}

		[SpecialName]
		[DebuggerNonUserCode]
		internal object DebugDisplay()
		{
			return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TelemetryType, string>>(new PrintfFormat<FSharpFunc<TelemetryType, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
		}

		public override string ToString()
		{
			return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TelemetryType, string>>(new PrintfFormat<FSharpFunc<TelemetryType, string>, Unit, string, string, TelemetryType>("%+A")).Invoke(this);
		}

		/// <summary>
		/// Sorts by tag. Error.CompareTo(UiEvent) gives 4 - 1 = 3, and a null argument gives 1.
		/// </summary>
		public int CompareTo(TelemetryType obj)
		{
			if (this != null)
			{
				if (obj != null)
				{
					int thisTag = _tag;
					int otherTag = obj._tag;
					if (thisTag == otherTag)
					{
						return 0;
					}
					return thisTag - otherTag;
				}
				return 1;
			}
			if (obj != null)
			{
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// Throws InvalidCastException for an object that is not a TelemetryType.
		/// </summary>
		public int CompareTo(object obj)
		{
			return CompareTo((TelemetryType)obj);
		}

		public int CompareTo(object obj, IComparer comp)
		{
			TelemetryType other = (TelemetryType)obj;
			if (this != null)
			{
				if ((TelemetryType)obj != null)
				{
					int thisTag = _tag;
					int otherTag = other._tag;
					if (thisTag == otherTag)
					{
						return 0;
					}
					return thisTag - otherTag;
				}
				return 1;
			}
			if ((TelemetryType)obj != null)
			{
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// The hash is the tag, 0 to 4.
		/// </summary>
		public int GetHashCode(IEqualityComparer comp)
		{
			if (this != null)
			{
				return _tag;
			}
			return 0;
		}

		public sealed override int GetHashCode()
		{
			return GetHashCode(GetComparer());
		}

		/// <summary>
		/// Equal only to another TelemetryType with the same tag. Null and other types give false.
		/// </summary>
		public bool Equals(object obj, IEqualityComparer comp)
		{
			if (this != null)
			{
				TelemetryType other = obj as TelemetryType;
				if (other != null)
				{
					int thisTag = _tag;
					int otherTag = other._tag;
					return thisTag == otherTag;
				}
				return false;
			}
			return !(obj != null);
		}

		public bool Equals(TelemetryType obj)
		{
			if (this != null)
			{
				if (obj != null)
				{
					int thisTag = _tag;
					int otherTag = obj._tag;
					return thisTag == otherTag;
				}
				return false;
			}
			return !(obj != null);
		}

		/// <summary>
		/// Uses an "as" cast, so it never throws on a mismatched type.
		/// </summary>
		public sealed override bool Equals(object obj)
		{
			TelemetryType other = obj as TelemetryType;
			if (other != null)
			{
				return Equals(other);
			}
			return false;
		}

		internal static IEqualityComparer GetComparer()
		{
			return LanguagePrimitives.GenericEqualityComparer;
		}
	}

	[CompilationMapping(SourceConstructFlags.Module)]
	public static partial class AsyncHelpers
	{
		/// <summary>
		/// Exposes TaskToAsyncConverter.Instance as a function from a Task to an async of unit. The
		/// same instance is returned on every read.
		/// </summary>
		[CompilationMapping(SourceConstructFlags.Value)]
		public static FSharpFunc<Task, FSharpAsync<Unit>> TaskWaiter => TaskToAsyncConverter.Instance;

		/// <summary>
		/// Passes a null timeout, so the async waits without a time limit. Its bool result reports
		/// whether the task's wait handle completed.
		/// </summary>
		internal static FSharpAsync<bool> AwaitTask(Task task)
		{
			return FSharpAsync.AwaitIAsyncResult(task, null);
		}

		/// <summary>
		/// Drops the bool from an async computation. This lets an awaited Task fit where an async
		/// of unit is expected.
		/// </summary>
		internal static FSharpAsync<Unit> IgnoreResult(FSharpAsync<bool> computation)
		{
			return FSharpAsync.Ignore(computation);
		}

		/// <summary>
		/// Wraps the condition and body in Delay, so nothing is evaluated when this method returns.
		/// The condition is first invoked when the resulting async is started, and again on each
		/// later start. The DeferredRunner that receives both decides what runs.
		/// </summary>
		[CompilationArgumentCounts(new int[] { 1, 1 })]
		public static FSharpAsync<Unit> CheckThenRun(FSharpFunc<Unit, FSharpAsync<bool>> condition, FSharpAsync<Unit> body)
		{
			return AsyncBuilder().Delay<Unit>(new DeferredRunner(condition, body));
		}

		/// <summary>
		/// Returns the shared default async builder. Delay is called on it, so that work is
		/// deferred by the standard F# async machinery.
		/// </summary>
		internal static FSharpAsyncBuilder AsyncBuilder()
		{
			return ExtraTopLevelOperators.DefaultAsyncBuilder;
		}
	}
}
