/*
 * Turns a Dictionary<string, object> into an array of name/value entries so that XmlSerializer,
 * which cannot serialize dictionaries directly, can write it to a file and read it back. saveData
 * wraps the dictionary with the converting constructor and serializes that instance. loadData
 * deserializes an instance and copies its Values into a new dictionary. XmlSerializer rebuilds
 * instances through the parameterless constructor and the public Values property.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace PhotoToolbox
{
    /* Class to support serialization of a Dictionary<string, object> */
    [Serializable]
    public class SerializableMetadata
    {
	    private SerializableMetadataValue[] values; 

        /* Default constructor for use by XML serialization */
	    public SerializableMetadata() { }

        /* Constructor to convert Dictionary<string, object> to an array of SerializableMetadataValues */
	    public SerializableMetadata(Dictionary<string, object> dict)
	    {	
		    // The array is sized to dict.Count and filled in the dictionary's enumeration order,
		    // so three entries land in values[0] to values[2].
		    values = new SerializableMetadataValue[dict.Count];
		    int a = 0;
            foreach (KeyValuePair<string, object> pair in dict)
            {
                values[a++] = new SerializableMetadataValue(pair.Key, pair.Value);
            }
	    }
        
        /* The array of SerializableMetadataValues */
        public SerializableMetadataValue[] Values
        {
            get { return this.values; }
            set { this.values = value; }
        }



        /* Load method to deserialize the Dictionary from filename */
        internal static Dictionary<string, object> loadData(string filename)
        {
            SerializableMetadata deserialized = null;
            Dictionary<string, object> dict = new Dictionary<string, object>();

            // A missing file is not an error, and the method returns an empty dictionary.
            if (File.Exists(filename))
            {
                XmlTextReader reader = new XmlTextReader(filename);
                // A null resolver stops the reader from fetching external resources, such as DTDs,
                // that the file refers to.
                reader.XmlResolver = null;
                XmlSerializer deserializer = new XmlSerializer(typeof(SerializableMetadata));
                try
                {
                    deserialized = deserializer.Deserialize(reader) as SerializableMetadata;
					// Each entry becomes a key named by its Name.
					foreach (SerializableMetadataValue value in deserialized.Values)
					{
						dict.Add(value.Name, value.Value);
					}
                }
                catch (IOException)
                {
                }
                catch (InvalidOperationException)
                {
                    // A truncated or malformed file gives the values read so far.
                }
                finally
                {
                    // The reader is closed whether or not deserialization succeeded.
                    reader.Close();
                }
            }
            return dict;
        }

        /* Save method to serialize the Dictionary to filename */
        internal static bool saveData(string filename, Dictionary<string, object> values)
        {
            // Failure is reported by returning false instead of throwing, because any exception
            // from building, opening or serializing sets ret to false.
            bool ret = true;
            XmlTextWriter writer = null;

            try
            {
                SerializableMetadata convertible = new SerializableMetadata(values);
                XmlSerializer serializer = new XmlSerializer(typeof(SerializableMetadata));
                // With a null encoding, XmlTextWriter writes UTF-8 and leaves the encoding
                // attribute out of the XML declaration.
                writer = new XmlTextWriter(filename, null);
                serializer.Serialize(writer, convertible);
            }
            catch (Exception)
            {
                ret = false;
            }
            finally
            {
                // writer stays null if the failure came before the file was opened, so it is
                // closed only once it exists.
                if (writer != null)
                    writer.Close();
            }

            return ret;
        }
    }
}
