/*
 * Parses dotted version strings into Major, Minor, Patch and Build and compares them field by
 * field in that order. Relational operators return false when either side is null, and equality
 * needs all four fields to match.
 */
using System;

namespace SaveSystem.Migration
{
	public class Version : IEquatable<Version>
	{
		public int Major { get; }
		
		public int Minor { get; }
		
		public int Patch { get; }
		
		public int Build { get; }

		public override string ToString()
		{
			return $"{Major}.{Minor}.{Patch}.{Build}";
		}

		public Version(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return;
			}
			
			// Only the text before the first space counts; "1.2.3 beta" gives Major 1, Minor 2,
			// Build 3 and Patch 0. Two parts fill Major and Build. Any other count, or null or
			// empty input, leaves all four at zero. A non-numeric part makes Convert.ToInt32
			// throw.
			var numbers = value.Split(' ')[0].Split('.');

			switch (numbers.Length)
			{
				case 2:
					Major = Convert.ToInt32(numbers[0]);
					Build = Convert.ToInt32(numbers[1]);
					break;
				case 3:
					Major = Convert.ToInt32(numbers[0]);
					Minor = Convert.ToInt32(numbers[1]);
					Build = Convert.ToInt32(numbers[2]);
					break;
				case 4:
					Major = Convert.ToInt32(numbers[0]);
					Minor = Convert.ToInt32(numbers[1]);
					Patch = Convert.ToInt32(numbers[2]);
					Build = Convert.ToInt32(numbers[3]);
					break;
			}
		}

		public static bool operator ==(Version m, Version v)
		{
			// Two null references are equal; a null and a non-null reference are not.
			return m is null ? v is null : m.Equals(v);
		}

		public static bool operator !=(Version m, Version v)
		{
			return !(m == v);
		}

		public static bool operator >(Version m, Version v)
		{
			if (m is not null && v is not null)
			{
				return (m.Major > v.Major) ||
				       (m.Major == v.Major && m.Minor > v.Minor) ||
				       (m.Major == v.Major && m.Minor == v.Minor && m.Patch > v.Patch) ||
				       (m.Major == v.Major && m.Minor == v.Minor && m.Patch == v.Patch && m.Build > v.Build);
			}

			return false;
		}

		public static bool operator <(Version m, Version v)
		{
			if (m is not null && v is not null)
			{
				return (m.Major < v.Major) ||
				       (m.Major == v.Major && m.Minor < v.Minor) ||
				       (m.Major == v.Major && m.Minor == v.Minor && m.Patch < v.Patch) ||
				       (m.Major == v.Major && m.Minor == v.Minor && m.Patch == v.Patch && m.Build < v.Build);
			}

			return false;
		}

		public static bool operator >=(Version m, Version v)
		{
			// If m is null and v is not, both this and <= return false.
			return m > v || m == v;
		}

		public static bool operator <=(Version m, Version v)
		{
			return m < v || m == v;
		}

		public bool GreaterWithoutBuildThan(Version v)
		{
			if (v is not null)
			{
				return (Major > v.Major) ||
				       (Major == v.Major && Minor > v.Minor) ||
				       (Major == v.Major && Minor == v.Minor && Patch > v.Patch);
			}

			return false;
		}

		public bool Equals(Version other)
		{
			if (other is null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			return Major == other.Major && Minor == other.Minor && Patch == other.Patch && Build == other.Build;
		}

		public override bool Equals(object obj)
		{
			if (obj is null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// An instance of a derived type never equals a Version, even with the same numbers.
			return obj.GetType() == GetType() && Equals((Version) obj);
		}

		public override int GetHashCode()
		{
			// Equal versions give equal hashes, which dictionary and set keys rely on.
			int hashCode = Major;
			hashCode = (hashCode * 397) ^ Minor;
			hashCode = (hashCode * 397) ^ Patch;
			hashCode = (hashCode * 397) ^ Build;
			return hashCode;
		}
	}
}
