using System.Collections.Generic;

namespace Microsoft.ImageMetadata
{
    /// <summary>
    /// One harvester reads and writes the tags belonging to a single metadata block of a file type,
    /// coordinated through a shared MetadataPolicy.
    /// </summary>
    public interface IHarvester
    {
        /// <summary>
        /// This init is invoked to coordinate values across multiple harvesters.
        /// The parent object harvester that creates this harvester calls this method.
        /// </summary>
        /// <param name="p">MetadataPolicy policy object</param>
        /// <param name="harvesterSpecific">string representing the specific part of
        /// the name-space that contains the values for the current file type harvester.
        ///
        /// In Exif this is the IFD section name</param>
        /// <returns>true if ifd is there, false if is not there - policy should be false on null input so return
        /// true for xmp </returns>
        bool init(MetadataPolicy p, object harvesterSpecific);

        /// <summary>
        /// The list of indices from the master index table this harvester is prepared
        /// to read information from and/or write information to.
        /// </summary>
        /// <returns>List of indices</returns>
        int[] getAffectedTagIndices();

        /// <summary>
        /// The list of indices from the master index table this harvester is interested
        /// in reading information from to complete its own read or write operations.
        /// Examples include "ServiceLevel" that is dependent on the "ServiceText"
        /// and "ServiceProgram" tags.
        /// </summary>
        int[] getInterestedTagIndicies();

        /// <summary>
        /// The list of names from the master index table this harvester is prepared
        /// to read information from and/or write information to.
        /// </summary>
        /// <returns>List of indices</returns>
        string[] getAffectedTagNames();

        /// <summary>
        /// This supports determining ordering of load of harvesters. Calls the interface
        /// getTouchedValues if the command is known to touch the file and instructs the
        /// harvester to set its InterestedValues from saved metadata to be consumed when
        /// after updates are read in after external modification.
        /// </summary>
        /// <param name="ifp">Image metadata object that encapsulates all the low level
        /// commands to read/write metadata</param>
        /// <returns>bool that indicates the command will touch the file and the values
        /// the harvester is interested in a particular call so that after the new values
        /// are read in they can be used to construct the new image</returns>
        bool touchFile(ImageFileProxy ifp);

        /// <summary>
        /// Gets any metadata from points that are dependent on remaining metadata
        /// so after the data is written out then the internal interested object
        /// is set to those values that can be used to new them or touch the file
        /// (like resize beyond the size the file supports)
        /// </summary>
        /// <param name="ifp">Image metadata object that encapsulates all the low level
        /// commands to read/write metadata</param>
        /// <returns>a series of objects of any type (probably int and string) that
        /// can be used as the interested values to touch the metadata after reading
        /// the updated metadata back in again</returns>
        object[] getTouchedValues(ImageFileProxy ifp);

        /// <summary>
        /// A set of tag names that are of interest to the harvester in all contexts
        /// such as size, content, and things that generate warnings like missing date taken
        /// </summary>
        string[] getInterestedTagNames();

        bool overwriteValues
        {
            get;
            set;
        }
    }
}
