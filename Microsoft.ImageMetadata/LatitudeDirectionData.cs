namespace Microsoft.ImageMetadata
{
    /// <summary>
    /// Latitude with a maximum of 90 degrees; Direction true means north.
    /// </summary>
    public class LatitudeDirectionData : DirectionData
    {
        /// <summary>
        /// Builds using the string format used in the Xmp GPS tag
        /// </summary>
        /// <param name="freeFormat"> string of format d,m,dir, or -decNumber, or decNumber</param>
        public LatitudeDirectionData(string freeFormat)
            : base(90, freeFormat)
        {
        }


        /// <summary>
        /// Builds using raw decimal values
        /// </summary>
        /// <param name="dec">Latitude value</param>
        public LatitudeDirectionData(double dec)
            : base(90, dec)
        {
        }

        /// <summary>
        /// Creates a new direction data object, using mins in the representation.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="mins"></param>
        /// <param name="dir">true is north, false is south.</param>
        public LatitudeDirectionData(int d, double mins, bool dir)
            : base(90, d, mins, dir)
        {
        }

        /// <summary>
        /// Creates a new direction data object, using seconds in the representation.
        /// </summary>
        /// <param name="deg"></param>
        /// <param name="min"></param>
        /// <param name="sec"></param>
        /// <param name="dir">true is north, false is south.</param>
        public LatitudeDirectionData(int deg, int min, int sec, bool dir)
            : this(deg, min, (double)sec, dir)
        { 
        }

        /// <summary>
        /// Creates a new direction data object, using seconds in the representation.
        /// </summary>
        /// <param name="deg"></param>
        /// <param name="min"></param>
        /// <param name="sec"></param>
        /// <param name="dir">true is north, false is south.</param>
        public LatitudeDirectionData(int deg, int min, double sec, bool dir)
            : base(90, deg, min, sec, dir)
        {
        }

        public override string ToString()
        {
            return base.ToString();
        }

        /// <summary>
        /// The decimal-degrees format carries its sign in the number, so no N or S suffix is added
        /// there.
        /// </summary>
        public override string ToString(int index)
        {
            string s = base.ToString(index);

            if (index != LATLONG_DECIMALDEGREES_FORMAT)
            {
                // For example, format 0 gives "37º 25' 5.38\" N".
                s += (Direction) ? " N" : " S";
            }
            return s;
        }
    }
}
