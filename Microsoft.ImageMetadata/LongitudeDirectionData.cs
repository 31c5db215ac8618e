namespace Microsoft.ImageMetadata
{
    /// <summary>
    /// Longitude with a maximum of 180 degrees; Direction true means east.
    /// </summary>
    public class LongitudeDirectionData : DirectionData
    {
        /// <summary>
        /// Builds using the string format used in the Xmp GPS tag
        /// </summary>
        /// <param name="freeFormat"> string of format d,m,dir, or -decNumber, or decNumber</param>
        public LongitudeDirectionData(string freeFormat)
            : base(180, freeFormat)
        {
        }


        /// <summary>
        /// Builds using raw decimal values
        /// </summary>
        /// <param name="dec">Longitude value</param>
        public LongitudeDirectionData(double dec)
            : base(180, dec)
        {
        }

        /// <summary>
        /// Creates a new direction data object, using mins in the representation.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="mins"></param>
        /// <param name="dir">true is east, false is west.</param>
        public LongitudeDirectionData(int d, double mins, bool dir)
            : base(180, d, mins, dir)
        {
        }

        /// <summary>
        /// Creates a new direction data object, using seconds in the representation.
        /// </summary>
        /// <param name="deg"></param>
        /// <param name="min"></param>
        /// <param name="sec"></param>
        /// <param name="dir">true is east, false is west.</param>
        public LongitudeDirectionData(int deg, int min, int sec, bool dir)
            : this(deg, min, (double)sec, dir)
        {
            
        }

        /// <summary>
        /// Creates a new direction data object, using seconds in the representation.
        /// </summary>
        /// <param name="deg"></param>
        /// <param name="min"></param>
        /// <param name="sec"></param>
        /// <param name="dir">true is east, false is west.</param>
        public LongitudeDirectionData(int deg, int min, double sec, bool dir)
            : base(180, deg, min, sec, dir)
        {
        }

      
        public override string ToString()
        {
            return base.ToString();
        }

        /// <summary>
        /// The decimal-degrees format carries its sign in the number, so no E or W suffix is added
        /// there.
        /// </summary>
        public override string ToString(int index)
        {
            string s = base.ToString(index);
            
            if (index != LATLONG_DECIMALDEGREES_FORMAT)
            {
                // For example, format 2 gives "122º, 30.5 W".
                s += (Direction) ? " E" : " W";
            }
            return s;
        }

     
    }
}
