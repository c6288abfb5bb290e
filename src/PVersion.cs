using System;
using System.Collections.Generic;
using System.Collections;

namespace HelperLibrary
{
    /// <summary>
    /// Portable versioning class implementation.
    /// </summary>
    public class PVersion : ArrayList<int>, IComparable<PVersion>, IComparable, IComparer<PVersion>, System.Collections.IComparer
    {
        /// <summary>
        /// Defines the default separator used on the version number (Ex: 1.10.4.2505).
        /// </summary>
        public const char Separator = '.';

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="PVersion"/> class, containing 
        /// initially no numerical version components.
        /// </summary>
        public PVersion()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PVersion"/> class using the specified string.
        /// The string format is x.y.z...., where 'x' is the Major, 'y' is the Minor, 
        /// 'z' is the Build and '...' are extra revision numbers (that is optional).
        /// </summary>
        /// <param name="ver">A string that contains a version number to convert.</param>
        public PVersion(string ver)
        {
            // Parsing happens here, so a malformed string makes the constructor throw
            // FormatException or OverflowException; a null or empty string leaves the version with
            // no components.
            Fill(ver);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PVersion"/> class using
        /// the specified major numeric.
        /// </summary>
        /// <param name="major">Major value ('x.x.x...').</param>
        public PVersion(int major)
        {
            Add(major);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PVersion"/> class using
        /// the specified major and minor numerics.
        /// </summary>
        /// <param name="major">Major value ('x.x.x...').</param>
        /// <param name="minor">Minor value ('x.y.x...').</param>
        public PVersion(int major, int minor)
        {
            Add(major);
            Add(minor);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PVersion"/> class using
        /// the specified major, minor and build numerics.
        /// </summary>
        /// <param name="major">Major value ('x.x.x...').</param>
        /// <param name="minor">Minor value ('x.y.z...').</param>
        /// <param name="build">Build value ('x.y.z...').</param>
        public PVersion(int major, int minor, int build)
        {
            Add(major);
            Add(minor);
            Add(build);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PVersion"/> class using
        /// the specified major, minor and build numerics.
        /// </summary>
        /// <param name="major">Major value ('x.x.x...').</param>
        /// <param name="minor">Minor value ('x.y.z...').</param>
        /// <param name="build">Build value ('x.y.z...').</param>
        /// <param name="revision">Revision value ('x.y.z.k...').</param>
        public PVersion(int major, int minor, int build, int revision)
        {
            Add(major);
            Add(minor);
            Add(build);
            Add(revision);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Create a PVersion instance from the specified string.
        /// <para>The string format is x.y.z...., where 'x' is the Major, 'y' is the Minor, 
        /// 'z' is the Build and '...' are extra revision numbers (that is optional).</para>
        /// </summary>
        /// <param name="ver">A string that contains a version number to convert.</param>
        /// <returns>A new PVersion instance, if first argument is a valid value.</returns>
        public static PVersion Create(string ver)
        {
            return new PVersion(ver);
        }

        /// <summary>
        /// Fills the class version components using the specified 
        /// string (Ex: 1.2.1255).
        /// </summary>
        /// <param name="ver">The string to fill the class with.</param>
        /// <exception cref="System.FormatException">Format of ver is invalid.</exception>
        /// <exception cref="System.OverflowException">Any item of ver represents a number less than System.Int32.MinValue 
        /// or greater than System.Int32.MaxValue.</exception>
        public void Fill(string ver)
        {
            Fill(ver, Separator);
        }

        /// <summary>
        /// Fills the class version components using the specified 
        /// string (Ex: 1.2.1255).
        /// </summary>
        /// <param name="ver">The string to fill the class with.</param>
        /// <param name="separator">Separator char to split version numbers.</param>
        /// <exception cref="System.FormatException">Format of ver is invalid.</exception>
        /// <exception cref="System.OverflowException">Any item of ver represents a number less than System.Int32.MinValue 
        /// or greater than System.Int32.MaxValue.</exception>
        public void Fill(string ver, char separator)
        {
            // Clearing first makes Fill replace the components instead of appending, so calling
            // Fill twice on the same instance does not merge versions.
            Clear();

            // A null or empty string yields an empty version, which compares lower than any
            // version with at least one component.
            if (string.IsNullOrEmpty(ver))
            {
                return;
            }

            string[] items = ver.Split(separator);
            foreach (string item in items)
            {
                // Empty segments count as zero, so "1..3" becomes 1.0.3 and "1." becomes 1.0.
                if (item == string.Empty)
                {
                    Add(0);
                }
                else
                {
                    // Convert.ToInt32 accepts a leading sign and surrounding white space, so " -2"
                    // parses to -2; letters throw FormatException.
                    Add(Convert.ToInt32(item));
                }
            }
        }

        /// <summary>
        /// Returns string representation of this instance (Ex: 1.2.1255).
        /// </summary>
        /// <returns>A string of this instance.</returns>
        public override string ToString()
        {
            return this.ToString(Separator);
        }

        /// <summary>
        /// Returns string representation of this instance (Ex: 1.2.1255).
        /// </summary>
        /// <param name="separator">Separator char used to split version numbers.</param>
        /// <returns>A string of this instance.</returns>
        public string ToString(char separator)
        {
            // Components are joined with the given separator; an empty version prints as an empty
            // string, so it does not round-trip to the "0" a parse of "0" would give.
            string str = string.Empty;

            for (int i = 0; i < this.Count; i++ )
            {
                if (i == 0)
                {
                    str += this[i].ToString();
                }
                else
                {
                    str += string.Format("{0}{1}", separator, this[i].ToString());
                }
            }

            return str;
        }
        #endregion

        #region CompareTo Methods
        /// <summary>
        /// Compares the current instance with another object of the same type and returns 
        /// an integer that indicates whether the current instance precedes, follows, or 
        /// occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <returns>A 32-bit signed integer that indicates whether the current instance 
        /// precedes, follows, or occurs in the same position in the sort order as the 
        /// obj parameter.</returns>
        public int CompareTo(PVersion other)
        {
            return Compare(this, other);
        }

        /// <summary>
        /// Compares the current instance with another object and returns 
        /// an integer that indicates whether the current instance precedes, follows, or 
        /// occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="obj">An object to compare with this instance.</param>
        /// <returns>A 32-bit signed integer that indicates whether the current instance 
        /// precedes, follows, or occurs in the same position in the sort order as the 
        /// obj parameter.</returns>
        public int CompareTo(object obj)
        {
            return ComparePV(this, obj);
        }

        /// <summary>
        /// Compares two objects and returns a value indicating whether one 
        /// is less than, equal to, or greater than the other.
        /// </summary>
        /// <param name="x">The first object to compare.</param>
        /// <param name="y">The second object to compare.</param>
        /// <returns>Negative integer if x is less than y; 
        /// 0 if x equals y; or positive integer if x is greater than y.</returns>
        public int Compare(PVersion x, PVersion y)
        {
            return ComparePV(x, y);
        }

        /// <summary>
        /// Compares two versions and returns a value indicating whether one 
        /// is less than, equal to, or greater than the other.
        /// </summary>
        /// <param name="x">The first object to compare.</param>
        /// <param name="y">The second object to compare.</param>
        /// <returns>Negative integer if x is less than y; 
        /// 0 if x equals y; or positive integer if x is greater than y.</returns>
        public int Compare(object x, object y)
        {
            return ComparePV(x, y);
        }

        /// <summary>
        /// Compares two versions and returns a value indicating whether one 
        /// is less than, equal to, or greater than the other.
        /// </summary>
        /// <param name="x">The first object to compare.</param>
        /// <param name="y">The second object to compare.</param>
        /// <returns>Negative integer if x is less than y; 
        /// 0 if x equals y; or positive integer if x is greater than y.</returns>
        public static int ComparePV(object x, object y)
        {
            // Null sorts before every non-null value, and two nulls are equal, so operators can be
            // used on null references without throwing.
            if (x == null)
            {
                return y == null ? 0 : -1;
            }

            if (y == null)
            {
                return 1;
            }

            PVersion px = x as PVersion;
            PVersion py = y as PVersion;

            // Only when both sides are PVersion is the numeric comparison used; any other pairing
            // falls through to a string comparison.
            if (px != null && py != null)
            {
                // An empty version sorts below every non-empty one, even one made only of zeros,
                // so an empty version and 0.0 are not equal.
                if (px.Count == 0)
                {
                    return py.Count == 0 ? 0 : -1;
                }
                else if (py.Count == 0)
                {
                    return 1;
                }

                int i = 0;

                // Components are compared pairwise from the most significant; the first difference
                // decides, so 1.10 is greater than 1.9.
                for (; i < px.Count && i < py.Count; i++)
                {
                    if (px[i] < py[i])
                    {
                        return -1;
                    }
                    else if (px[i] > py[i])
                    {
                        return 1;
                    }
                }

                if (px.Count == py.Count)
                {
                    return 0;
                }
                else if (px.Count > py.Count)
                {
                    for (; i < px.Count; i++)
                    {
                        // Only a positive extra component makes the longer version greater; a
                        // negative one parsed from "-1" is skipped and the versions stay equal.
                        if (px[i] > 0)
                        {
                            return 1;
                        }
                    }
                }
                else
                {
                    for (; i < py.Count; i++)
                    {
                        if (py[i] > 0)
                        {
                            return -1;
                        }
                    }
                }

                return 0;
            }

            // Mixed or non-version objects are ordered by their text, so "10" sorts before "9" on
            // this path.
            return x.ToString().CompareTo(y.ToString());
        }
        #endregion

        #region Equations
        /// <summary>
        /// Returns a value indicating whether one versions is less than other.
        /// </summary>
        /// <param name="x">The source version.</param>
        /// <param name="y">The target version.</param>
        /// <returns>true if x is less than y; otherwise, false.</returns>
        public static bool operator <(PVersion x, PVersion y)
        {
            return PVersion.ComparePV(x, y) < 0;
        }

        /// <summary>
        /// Returns a value indicating whether one versions is greather than other.
        /// </summary>
        /// <param name="x">The source version.</param>
        /// <param name="y">The target version.</param>
        /// <returns>true if x is greather than y; otherwise, false.</returns>
        public static bool operator >(PVersion x, PVersion y)
        {
            return PVersion.ComparePV(x, y) > 0;
        }

        /// <summary>
        /// Returns a value indicating whether one versions is equal to other.
        /// </summary>
        /// <param name="x">The source version.</param>
        /// <param name="y">The target version.</param>
        /// <returns>true if x equal to y; otherwise, false.</returns>
        public static bool operator ==(PVersion x, PVersion y)
        {
            // Equality goes through ComparePV, so two distinct instances with equal components
            // compare equal, and null == null is true.
            return PVersion.ComparePV(x, y) == 0;
        }

        /// <summary>
        /// Returns a value indicating whether one versions is not equal to other.
        /// </summary>
        /// <param name="x">The source version.</param>
        /// <param name="y">The target version.</param>
        /// <returns>true if x is not equal to y; otherwise, false.</returns>
        public static bool operator !=(PVersion x, PVersion y)
        {
            return !(PVersion.ComparePV(x, y) == 0);
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Returns a value indicating whether this instance is equal to 
        /// a specified System.Object instance.
        /// </summary>
        /// <param name="obj">An System.Object to compare with this instance.</param>
        /// <returns>true if obj equals the value of this instance; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // Equals follows the numeric comparison, so 1.2 equals 1.2.0, and GetHashCode below
            // follows it.
            return obj is PVersion ? this == (PVersion)obj : base.Equals(obj);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // Trailing components of zero or less are left out, as the comparison ignores them, so
            // 1.2 and 1.2.0 hash alike.
            int count = this.Count, hash = 0;
            while (count > 0 && this[count - 1] <= 0)
                count--;
            for (int i = 0; i < count; i++)
                hash = hash * 31 + this[i];
            return hash;
        }
        #endregion

        #region Major
        /// <summary>
        /// Gets the major value of this instance. (Ex of major value is 'X' 
        /// in this notation: 'X.y.z')
        /// </summary>
        public int Major
        {
            get
            {
                // Missing components read as 0, matching the comparison rule that treats absent
                // trailing components as zero.
                if (this.Count < 1)
                {
                    return 0;
                }
                else
                {
                    return this[0];
                }
            }
        }
        #endregion

        #region Minor
        /// <summary>
        /// Gets the minor value of this instance. (Ex of minor value is 'Y' 
        /// in this notation: 'x.Y.z')
        /// </summary>
        public int Minor
        {
            get
            {
                if (this.Count < 2)
                {
                    return 0;
                }
                else
                {
                    return this[1];
                }
            }
        }
        #endregion

        #region Build
        /// <summary>
        /// Gets the build value of this instance. (Ex of build value is 'Z' 
        /// in this notation: 'x.y.Z')
        /// </summary>
        public int Build
        {
            get
            {
                if (this.Count < 3)
                {
                    return 0;
                }
                else
                {
                    return this[2];
                }
            }
        }
        #endregion

        #region Revision
        /// <summary>
        /// Gets the revision value of this instance. (Ex of revision value is '4' 
        /// in this notation: 'x.y.z.4...')
        /// </summary>
        public int Revision
        {
            get
            {
                if (this.Count < 4)
                {
                    return 0;
                }
                else
                {
                    return this[3];
                }
            }
        }
        #endregion
    }
}
