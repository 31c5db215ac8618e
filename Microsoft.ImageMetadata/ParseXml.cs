/*
 * Loads an XML metadata policy from a file path or a stream into lists of image types, tags,
 * policies, data types and translators, then links them to each other by index. load reads the
 * document with external resolution switched off. parseXmlDom walks down to a MetadataPolicy
 * element, and parseMetadataPolicyNode hands each known section to its own parser, while unknown
 * nodes go to parseGenericNode, which only recurses. The section parsers append to lists owned by
 * the ParseXml instance, and validate then replaces DataType and Translator names with list
 * indexes and builds each policy's Fixup table. Malformed attributes and unresolved names raise
 * ParseMetadataException, but tags or policies lacking a name or entries are silently dropped.
 */
using System;
using System.IO;
using System.Xml;

namespace Microsoft.ImageMetadata
{
    #region Main entry class

    /// <summary>
    /// This is hoe the program workds :
    /// - all item read / written are named based 
    /// - supported items follow a tree like hierarchy dictated bu the xml scheme
    /// - each item has a registered name used duribg operation of load, preset, store, tranformation
    /// - when the item is loaded / preset / stored it will call a particular DataTranslator 
    ///   that provides info like converer cill path, geters, setters, serialize/desrialize
    ///   and other methods depending on the purpose
    ///   
    /// </summary>
    internal class ParseXml
    {
        //!!! these must be in sync with the propserary WIC "policy"
        //!!! these are used in validation and in control of varan the policty
        internal const uint VT_VECTOR = 0x1000;
        /// <summary>
        /// VARTYPE codes from the COM PROPVARIANT type, matched by name in VarType elements and
        /// ORed into TagElement.VarType. VT_VECTOR is a modifier bit above the base codes, so
        /// VarType children VT_VECTOR and VT_LPSTR give 0x1000 | 30 = 0x101E, and VT_EMPTY, being
        /// 0, adds nothing.
        /// </summary>
        internal const uint VT_LPSTR = 30;
        internal const uint VT_LPWSTR = 31;
        internal const uint VT_UI8 = 21;
        internal const uint VT_I8 = 20;
        internal const uint VT_UI2 = 18;
        internal const uint VT_BSTR = 8;
        internal const uint VT_EMPTY = 0;

        /// <summary>
        /// Small values meant for the low byte picked out by WIC_POLICY_TYPE_MASK; a WicFlags
        /// element named Code ORs in WIC_CODE, which stays clear of the high flag bits below.
        /// </summary>
        internal const uint WIC_PMH_TAG = 1;
        internal const uint WIC_CODE = 2;

        /// <summary>
        /// The mask covers bits 0 to 7, while every flag from WIC_WRITE_MANY to WIC_NOREMOVE is a
        /// single bit in the top byte, so a type value and the flags share one uint without
        /// overlap: WicFlags XmpBag plus WriteMany gives 0x10000000 | 0x80000000 = 0x90000000.
        /// </summary>
        internal const uint WIC_POLICY_TYPE_MASK = 0x000000FF;
        internal const uint WIC_WRITE_MANY = 0x80000000;
        internal const uint WIC_XMP_ALT = 0x40000000;
        internal const uint WIC_XMP_SEQ = 0x20000000;
        internal const uint WIC_XMP_BAG = 0x10000000;
        internal const uint WIC_XMP_STRUCT = 0x08000000;
        internal const uint WIC_NOREMOVE = 0x04000000;

        /// <summary>
        /// These lists are filled during parsing and handed to MetadataPolicy by load; no field is
        /// ever cleared, so a second load on the same instance appends to what the first one
        /// parsed.
        /// </summary>
        private Tags tags = new Tags();
        private Policies policies = new Policies();
        /// <summary>
        /// Created by the first CSharp or CPlusPlus element and reused for later ones, so a later
        /// CSharp element overwrites the class and namespace of an earlier one.
        /// </summary>
        private SourceFileGenerator sourceGenerator;
        private Mimes mimes = new Mimes();
        /// <summary>
        /// types and translators are created by parseTypesNode and parseTranslatorsNode on their
        /// first accepted element, so their order fixes the indexes stored later.
        /// </summary>
        private DataTypes types;
        private DataTranslators translators;
        //translator is an object able to convert the object type specified in the policy schema
        //into an object type understood by the unmanaged WIC callback funciton
        //translators are created via the schema element and are put in group
        //types are the aggregate things indetified
        private bool defaultObjToString = false;
        /// <summary>
        /// Both options default to false and turn true only through the MetadataPolicy attributes
        /// DefaultObject="string" and PhotoInfoCompat="yes"; load copies them into the result.
        /// </summary>
        private bool photoInfoV1Compat = false;

        // this is used to create one of the lists
        // all lists are simple containers and the get a ony a few methods
        void init()
        {
            // Checks only the three lists created with the instance; types, translators and the
            // source generator are created later, on demand.
            DebugEx.Assert(this.tags != null &&
            this.policies != null && this.mimes != null, "Can not create data for ParseXML");
        }

        // this is used to create search lists
        //								  
        // parsing is done as follows :
        // schema tree is parsed and info is registered into list
        // all names are indexed into the list
        // when tag set is created each tag is indexed into the parse tree
        // 
        internal ParseXml()
        {
            // With neither a file name nor a stream set, the parameterless load returns null, so
            // this instance must be loaded through load(string).
            this.init();
        }

        /// <summary>
        /// The stored path is read by the parameterless load and takes precedence over any stream.
        /// </summary>
        internal ParseXml(string fn)
        {
            this.init();
            this.filename = fn;
        }

        /// <summary>
        /// The stream is used by load only when no file name has been set.
        /// </summary>
        internal ParseXml(System.IO.Stream str)
        {
            this.init();
            this.stream = str;
        }

        /// <summary>
        /// True only when at least one Policy element had both a Name and a Tag child, because
        /// Group.Valid tests for a non-empty list; before load the list is empty and this is false.
        /// </summary>
        public bool Valid
        {
            get
            {
                return this.policies.Valid;
            }
        }

        /// <summary>
        /// Returns null for a missing attribute; callers that go on to call CompareTo or ToLower on
        /// the result use the two-argument form instead.
        /// </summary>
        private string nodeToString(XmlNode node)
        {
            return this.nodeToString(node, false);
        }

        /// <summary>
        /// With notNullPlease set, both a missing node and a node without a value yield
        /// string.Empty, which lets callers compare the result without a null check; otherwise
        /// node.Value is returned as it is.
        /// </summary>
        private string nodeToString(XmlNode node, bool notNullPlease)
        {
            if (node == null)
            {
                if (notNullPlease)
                {
                    return string.Empty;
                }
                else
                {
                    return null;
                }
            }
            if (notNullPlease && node.Value == null)
            {
                return string.Empty;
            }
            return node.Value;
        }

        /// <summary>
        /// Each ImageType child needs non-empty Mime and Guid attributes and becomes a MimeNode
        /// appended to mimes in document order. At most one ImageType may carry a Default
        /// attribute: its presence alone marks the default, whatever its value, and a second one
        /// throws. AliasTo is optional and stays null when absent.
        /// </summary>
        private void parseImageTypesNode(XmlNode node)
        {
            if (!this.isTheNodeInteresting(node, false))
            {
                return;
            }

            if (node.HasChildNodes)
            {
                // defFound lives across the whole loop, so the single-default check covers every
                // ImageType sibling, not just one element.
                Boolean defFound = false;
                // node is reused as the loop cursor from here on and no longer refers to the
                // ImageTypes element.
                node = node.FirstChild;
                for (; node != null; node = node.NextSibling)
                {
                    Boolean foundImageMime = false;

                    if (node.NodeType == XmlNodeType.Element && node.Name.CompareTo("ImageType") == 0)
                    {
                        foundImageMime = true;
                        XmlNode defAttr = node.Attributes.GetNamedItem("Default");
                        string mimeStr = this.nodeToString(node.Attributes.GetNamedItem("Mime"));
                        string guidStr = this.nodeToString(node.Attributes.GetNamedItem("Guid"));

                        bool isItDefault = false;
                        String aliasMimeType = this.nodeToString(node.Attributes.GetNamedItem("AliasTo"));

                        // An empty attribute counts as missing, the same as an absent one.
                        if (String.IsNullOrEmpty(mimeStr) || String.IsNullOrEmpty(guidStr))
                        {
                            throw new ParseMetadataException("No mime or guid attributes", node);
                        } 

                        if (defAttr != null)
                        {
                            if (defFound)
                            {
                                throw new ParseMetadataException("Second default node found", node);
                            }
                            defFound = true;
                            isItDefault = true;
                        }
                        MimeNode mime = new MimeNode(mimeStr, guidStr, isItDefault, aliasMimeType);
                        DebugEx.Assert(mime != null, "Can not create MimeType node");
                        mimes.Add(mime);
                    }
                    // Any node that is not an ImageType element, including comments and text, goes
                    // to parseGenericNode, which descends into it but records nothing.
                    if (!foundImageMime)
                    {
                        this.parseGenericNode(node);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one Tag from a Tag element. Known attributes set the name, data type, translator
        /// and access flags, and any other attribute with a non-empty value is kept as a key/value
        /// pair. Each File child becomes a TagElement holding a path, a VARTYPE word and a WIC flag
        /// word. Returns null when the tag has no Name or no File child, and throws on an unknown
        /// Write, VarType or WicFlags value.
        /// </summary>
        private Tag parseTagNode(XmlNode node)
        {
            Tag tag = new Tag();
            DebugEx.Assert(tag != null, "Can not create tag element");
            if (node.Attributes != null)
            {
                // Read and Write are collected first and mapped after the loop, so their position
                // among the attributes does not matter and a missing one falls back to always.
                String readValue = String.Empty;
                String writeValue = String.Empty;
                for (int i = 0; i < node.Attributes.Count; i++)
                {
                    String attr = node.Attributes[i].Name;
                    String value = node.Attributes[i].Value;

                    if (attr.CompareTo("Name") == 0)
                    {
                        tag.Name = value;
                    }
                    else if (attr.CompareTo("DataType") == 0)
                    {
                        tag.DataTypeName = value;
                    }
                    else if (attr.CompareTo("Translator") == 0)
                    {
                        tag.DataTranslatorName = value;
                    }
                    else if (attr.CompareTo("Read") == 0)
                    {
                        readValue = value;
                    }
                    else if (attr.CompareTo("Write") == 0)
                    {
                        writeValue = value;
                    }
                    else if (!String.IsNullOrEmpty(attr) && !String.IsNullOrEmpty(value))
                    {
                        // Extra attributes are kept on the tag for getKeyedValue; one with an
                        // empty value is dropped, so getKeyedValue returns string.Empty for it
                        // just as for a key never given.
                        tag.addKeyValue(attr, value);
                    }
                }

                // A missing Read means always; a Read value other than always is not rejected, and
                // no setter is called for it, so ReadFlags keeps the value the Tag was constructed
                // with.
                if (String.IsNullOrEmpty(readValue))
                {
                    tag.ReadFlags = DataReadWriteAttributes.always;
                }
                else
                {
                    if (readValue.CompareTo("always") == 0)
                    {
                        tag.ReadFlags = DataReadWriteAttributes.always;
                    }
                }

                // Write accepts always, policyOnly, never and previousData, the last mapping to
                // previousOnly, and any other non-empty value throws; a Tag inside a Policy spells
                // that same setting previousOnly instead.
                if (String.IsNullOrEmpty(writeValue))
                {
                    tag.WriteFlags = DataReadWriteAttributes.always;
                }
                else
                {
                    if (writeValue.CompareTo("always") == 0)
                    {
                        tag.WriteFlags = DataReadWriteAttributes.always;
                    }
                    else if (writeValue.CompareTo("policyOnly") == 0)
                    {
                        tag.WriteFlags = DataReadWriteAttributes.policyOnly;
                    }
                    else if (writeValue.CompareTo("never") == 0)
                    {
                        tag.WriteFlags = DataReadWriteAttributes.never;
                    }
                    else if (writeValue.CompareTo("previousData") == 0)
                    {
                        tag.WriteFlags = DataReadWriteAttributes.previousOnly;
                    }
                    else
                    {
                        throw new ParseMetadataException("Invalid Attribute", node);
                    }
                }
            }
            if (node.HasChildNodes)
            {
                // From here node walks the children, so exceptions thrown below report the File
                // element being processed rather than the Tag element.
                node = node.FirstChild;
                for (; node != null; node = node.NextSibling)
                {
                    // Children other than File elements are skipped without being walked.
                    if (node.NodeType == XmlNodeType.Element && node.Name.CompareTo("File") == 0)
                    {
                        if (node.Attributes == null)
                        {
                            throw new ParseMetadataException("No tag attributes", node);
                        }
                        // Type becomes the element name and is required, since AddElement refuses
                        // an empty name; Path falls back to string.Empty when absent.
                        string fileTypeStr = this.nodeToString(node.Attributes.GetNamedItem("Type"));
                        String path = this.nodeToString(node.Attributes.GetNamedItem("Path"), true);
                        // Both words start at zero and gather bits from every VarType and WicFlags
                        // child in document order, so repeating a name changes nothing: VT_VECTOR
                        // followed by VT_LPWSTR gives 0x1000 | 31 = 0x101F.
                        uint varTypes = VT_EMPTY;
                        uint wicFlags = 0;
                        if (node.HasChildNodes)
                        {
                            for (XmlNode file = node.FirstChild; file != null; file = file.NextSibling)
                            {
                                if (file.NodeType == XmlNodeType.Element)
                                {
                                    if (file.Name.CompareTo("VarType") == 0)
                                    {
                                        // An unknown VarType name throws, except VT_EMPTY, which
                                        // is accepted and leaves the word unchanged; a VarType
                                        // without a Name reads as string.Empty and therefore
                                        // throws as well.
                                        String varName = this.nodeToString(file.Attributes.GetNamedItem("Name"), true);
                                        if (varName.CompareTo("VT_VECTOR") == 0)
                                        {
                                            varTypes |= VT_VECTOR;
                                        }
                                        else if (varName.CompareTo("VT_LPSTR") == 0)
                                        {
                                            varTypes |= VT_LPSTR;
                                        }
                                        else if (varName.CompareTo("VT_LPWSTR") == 0)
                                        {
                                            varTypes |= VT_LPWSTR;
                                        }
                                        else if (varName.CompareTo("VT_UI2") == 0)
                                        {
                                            varTypes |= VT_UI2;
                                        }
                                        else if (varName.CompareTo("VT_UI8") == 0)
                                        {
                                            varTypes |= VT_UI8;
                                        }
                                        else if (varName.CompareTo("VT_I8") == 0)
                                        {
                                            varTypes |= VT_I8;
                                        }
                                        else if (varName.CompareTo("VT_BSTR") == 0)
                                        {
                                            varTypes |= VT_BSTR;
                                        }
                                        else if (varName.CompareTo("VT_EMPTY") != 0)
                                        {
                                            throw new ParseMetadataException("illegal element", node);
                                        }
                                    }
                                    else if (file.Name.CompareTo("WicFlags") == 0)
                                    {
                                        // Each recognised WicFlags name ORs in its own bit; an
                                        // unknown or missing name throws.
                                        String wicName = this.nodeToString(file.Attributes.GetNamedItem("Name"), true);
                                        if (wicName.CompareTo("Code") == 0)
                                        {
                                            wicFlags |= WIC_CODE;
                                        }
                                        else if (wicName.CompareTo("WriteMany") == 0)
                                        {
                                            wicFlags |= WIC_WRITE_MANY;
                                        }
                                        else if (wicName.CompareTo("XmpAlt") == 0)
                                        {
                                            wicFlags |= WIC_XMP_ALT;
                                        }
                                        else if (wicName.CompareTo("XmpSeq") == 0)
                                        {
                                            wicFlags |= WIC_XMP_SEQ;
                                        }
                                        else if (wicName.CompareTo("XmpBag") == 0)
                                        {
                                            wicFlags |= WIC_XMP_BAG;
                                        }
                                        else if (wicName.CompareTo("XmpStruct") == 0)
                                        {
                                            wicFlags |= WIC_XMP_STRUCT;
                                        }
                                        else if (wicName.CompareTo("XmpNoRemove") == 0)
                                        {
                                            wicFlags |= WIC_NOREMOVE;
                                        }
                                        else
                                        {
                                            throw new ParseMetadataException("illegal element", node);
                                        }
                                    }
                                }
                            }
                        }
                        // AddElement returns false only for an empty name, so a File element
                        // without Type aborts the whole parse.
                        if (!tag.AddElement(fileTypeStr, path, varTypes, wicFlags))
                        {
                            throw new ParseMetadataException("illegal element", node);
                        }
                    }
                }
            }
            // A nameless or empty tag is not an error here: parseTagsNode drops the null, and any
            // policy naming such a tag fails later in validate.
            if (String.IsNullOrEmpty(tag.Name) || tag.Count == 0)
            {
                return null;
            }
            return tag;
        }

        /// <summary>
        /// Adds every Tag child to tags in document order through parseTagNode; duplicate tag names
        /// are all kept, and find later returns the first of them.
        /// </summary>
        private void parseTagsNode(XmlNode node)
        {
            if (!this.isTheNodeInteresting(node, false))
            {
                return;
            }

            if (node.HasChildNodes)
            {
                node = node.FirstChild;
                for (; node != null; node = node.NextSibling)
                {
                    Boolean foundTag = false;

                    if (node.NodeType == XmlNodeType.Element && node.Name.CompareTo("Tag") == 0)
                    {
                        foundTag = true;
                        Tag tag = this.parseTagNode(node);
                        if (tag != null)
                        {
                            this.tags.Add(tag);
                        }
                    }
                    if (!foundTag)
                    {
                        this.parseGenericNode(node);
                    }
                }
            }
        }

        /// <summary>
        /// Records the C# class and namespace used for source generation. CSharp and CPlusPlus
        /// elements both require Name and Namespace and both create the generator, but only CSharp
        /// values are stored, so a section holding only CPlusPlus yields a generator with no C#
        /// names.
        /// </summary>
        private void parseSourceGenerationNode(XmlNode node)
        {
            if (!this.isTheNodeInteresting(node, false))
            {
                return;
            }
            if (node.HasChildNodes)
            {
                node = node.FirstChild;
                for (; node != null; node = node.NextSibling)
                {
                    Boolean foundClass = false;
                    // csharp is reset for every child, so only the element being examined decides
                    // which branch applies.
                    Boolean csharp = true;

                    if (node.NodeType == XmlNodeType.Element)
                    {
                        if (node.Name.CompareTo("CSharp") == 0)
                        {
                            foundClass = true;
                        }
                        else if (node.Name.CompareTo("CPlusPlus") == 0)
                        {
                            foundClass = true;
                            csharp = false;
                        }
                        if (foundClass)
                        {
                            // Both attributes are required; a missing or empty one throws before
                            // the generator is touched.
                            string className = this.nodeToString(node.Attributes.GetNamedItem("Name"));
                            string namespaceName = this.nodeToString(node.Attributes.GetNamedItem("Namespace"));

                            if (String.IsNullOrEmpty(className) || String.IsNullOrEmpty(namespaceName))
                            {
                                throw new ParseMetadataException("illegal class definition", node);
                            }
                            else
                            {
                                if (this.sourceGenerator == null)
                                {
                                    this.sourceGenerator = new SourceFileGenerator();
                                    DebugEx.Assert(this.sourceGenerator != null, "Can not create source generator node");
                                }
                                if (csharp)
                                {
                                    this.sourceGenerator.CSharpClass = className;
                                    this.sourceGenerator.CSharpNamespace = namespaceName;
                                }
                            }
                        }
                    }
                    if (!foundClass)
                    {
                        this.parseGenericNode(node);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a DataType when isItDataType is true and a DataTranslator otherwise; callers
        /// cast the CodeNode back to the type they asked for. Name is always required. Returns null
        /// only when the node has no attribute collection.
        /// </summary>
        private CodeNode parseClassNode(XmlNode node, bool isItDataType)
        {
            if (node.Attributes == null)
            {
                return null;
            }
            string className = this.nodeToString(node.Attributes.GetNamedItem("Name"));
            string nameSpace = this.nodeToString(node.Attributes.GetNamedItem("Namespace"));
            if (String.IsNullOrEmpty(className))
            {
                throw new ParseMetadataException("illegal class definiton", node);
            }
            // data types can be intrinsic never need namespace
            if (!isItDataType && String.IsNullOrEmpty(nameSpace))
            {
                throw new ParseMetadataException("illegal class definiton (missing namespace)", node);
            }
            CodeNode classNode;
            if (isItDataType)
            {
                classNode = new DataType(className, nameSpace);
            }
            else
            {
                classNode = new DataTranslator(className, nameSpace);
            }
            DebugEx.Assert(classNode != null, "Can not create new DataType node");
            return classNode;
        }

        /// <summary>
        /// Builds one Policy. Name, DataType, Translator and Verb come from attributes, and each
        /// Tag child adds a PolicyElement with read and write flags. A Verb of first, or none,
        /// keeps the FirstOf default; combine and concat switch it; anything else throws. Children
        /// other than Tag elements are ignored and not walked. Returns null when the policy has no
        /// Name or no Tag child.
        /// </summary>
        private Policy parsePolicyNode(XmlNode node)
        {
            Policy policy = new Policy();
            DebugEx.Assert(policy != null, "Can not create new Policy element.");
            if (node.Attributes != null)
            {
                policy.Name = this.nodeToString(node.Attributes.GetNamedItem("Name"));
                policy.DataTypeName = this.nodeToString(node.Attributes.GetNamedItem("DataType"));
                policy.DataTranslatorName = this.nodeToString(node.Attributes.GetNamedItem("Translator"));
                string verb = this.nodeToString(node.Attributes.GetNamedItem("Verb"));
                if (!String.IsNullOrEmpty(verb))
                {
                    if (verb.CompareTo("combine") == 0)
                    {
                        policy.Verb = PolicyVerb.Combine;
                    }
                    else if (verb.CompareTo("concat") == 0)
                    {
                        policy.Verb = PolicyVerb.Concat;
                    }
                    else if (verb.CompareTo("first") != 0)
                    {
                        throw new ParseMetadataException("Invalid Attribute", node);
                    }
                }
            }

            if (node.HasChildNodes)
            {
                node = node.FirstChild;
                for (; node != null; node = node.NextSibling)
                {
                    if (node.NodeType == XmlNodeType.Element && node.Name.CompareTo("Tag") == 0)
                    {
                        if (node.Attributes == null)
                        {
                            throw new ParseMetadataException("Missing tag", node);
                        }
                        // Name may refer either to a Tag or to another Policy; validate decides
                        // which, after the whole document is parsed.
                        string name = this.nodeToString(node.Attributes.GetNamedItem("Name"));
                        string read = this.nodeToString(node.Attributes.GetNamedItem("Read"));
                        string write = this.nodeToString(node.Attributes.GetNamedItem("Write"));
                        // Both values default to always when the attribute is absent; Read accepts
                        // only always or immediate and throws on anything else.
                        int readAllowed = DataReadWriteAttributes.always;
                        int writeAllowed = DataReadWriteAttributes.always;
                        if (String.IsNullOrEmpty(read))
                        {
                            readAllowed = DataReadWriteAttributes.always;
                        }
                        else
                        {
                            if (read.CompareTo("always") == 0)
                            {
                                readAllowed = DataReadWriteAttributes.always;
                            }
                            else if (read.CompareTo("immediate") == 0)
                            {
                                readAllowed = DataReadWriteAttributes.immediate;
                            }
                            else
                            {
                                throw new ParseMetadataException("Invalid Attribute", node);
                            }
                        }
                        // Write accepts always, policyOnly, never and previousOnly; previousData,
                        // which a top-level Tag element accepts, throws here.
                        if (String.IsNullOrEmpty(write))
                        {
                            writeAllowed = DataReadWriteAttributes.always;
                        }
                        else
                        {
                            if (write.CompareTo("always") == 0)
                            {
                                writeAllowed = DataReadWriteAttributes.always;
                            }
                            else if (write.CompareTo("policyOnly") == 0)
                            {
                                writeAllowed = DataReadWriteAttributes.policyOnly;
                            }
                            else if (write.CompareTo("never") == 0)
                            {
                                writeAllowed = DataReadWriteAttributes.never;
                            }
                            else if (write.CompareTo("previousOnly") == 0)
                            {
                                writeAllowed = DataReadWriteAttributes.previousOnly;
                            }
                            else
                            {
                                throw new ParseMetadataException("Invalid Attribute", node);
                            }
                        }
                        // Add fails only for an empty Name, so a nameless Tag child throws instead
                        // of being skipped.
                        if (!policy.Add(name, readAllowed, writeAllowed))
                        {
                            throw new ParseMetadataException("illegal policy tag", node);
                        }
                    }
                }
            }
            if (String.IsNullOrEmpty(policy.Name) || policy.Count == 0)
            {
                return null;
            }
            return policy;
        }

        /// <summary>
        /// Each Type child becomes a DataType appended to types; the order here fixes the indexes
        /// validate stores in DataTypeIdx.
        /// </summary>
        private void parseTypesNode(XmlNode node)
        {
            if (!this.isTheNodeInteresting(node, false))
            {
                return;
            }
            if (node.HasChildNodes)
            {
                node = node.FirstChild;
                for (; node != null; node = node.NextSibling)
                {
                    Boolean foundClass = false;

                    if (node.NodeType == XmlNodeType.Element && node.Name.CompareTo("Type") == 0)
                    {
                        // The cast holds because parseClassNode with isItDataType true produces
                        // only a DataType or null.
                        DataType dt = (DataType)this.parseClassNode(node, true);
                        if (dt != null)
                        {
                            if (this.types == null)
                            {
                                this.types = new DataTypes();
                            }
                            DebugEx.Assert(this.types != null, "Can not create DataTypes array container.");
                            this.types.Add(dt);
                        }
                        foundClass = true;
                    }

                    if (!foundClass)
                    {
                        this.parseGenericNode(node);
                    }
                }
            }
        }

        /// <summary>
        /// Each Translator child becomes a DataTranslator appended to translators; a translator
        /// without Namespace throws in parseClassNode.
        /// </summary>
        private void parseTranslatorsNode(XmlNode node)
        {
            if (!this.isTheNodeInteresting(node, false))
            {
                return;
            }
            if (node.HasChildNodes)
            {
                node = node.FirstChild;
                for (; node != null; node = node.NextSibling)
                {
                    Boolean foundClass = false;

                    if (node.NodeType == XmlNodeType.Element && node.Name.CompareTo("Translator") == 0)
                    {
                        DataTranslator dt = (DataTranslator)this.parseClassNode(node, false);
                        if (dt != null)
                        {
                            if (this.translators == null)
                            {
                                this.translators = new DataTranslators();
                            }
                            DebugEx.Assert(this.translators != null, "Can not create DataTranslators array container.");
                            this.translators.Add(dt);
                        }
                        foundClass = true;
                    }
                    if (!foundClass)
                    {
                        this.parseGenericNode(node);
                    }
                }
            }
        }

        /// <summary>
        /// Adds parsed Policy elements to policies; a null result from parsePolicyNode is dropped
        /// without error, and the element still counts as handled, so it is not walked further.
        /// </summary>
        private void parsePoliciesNode(XmlNode node)
        {
            if (!this.isTheNodeInteresting(node, false))
            {
                return;
            }
            if (node.HasChildNodes)
            {
                node = node.FirstChild;
                for (; node != null; node = node.NextSibling)
                {
                    Boolean metadataPolicy = false;
                    if (node.NodeType == XmlNodeType.Element && node.Name.CompareTo("Policy") == 0)
                    {
                        Policy policy = this.parsePolicyNode(node);
                        if (policy != null)
                        {
                            this.policies.Add(policy);
                        }
                        metadataPolicy = true;
                    }
                    if (!metadataPolicy)
                    {
                        this.parseGenericNode(node);
                    }
                }
            }
        }

        /// <summary>
        /// Filters nodes for the recursive walkers. Null, comment, CDATA and significant-whitespace
        /// nodes are skipped, and any other type, including elements, text and plain whitespace,
        /// counts as interesting. The Document node is accepted only with allowDocumentType, which
        /// only parseXmlDom passes, since its walk starts at the XmlDocument; any other parser
        /// reaching a Document node throws.
        /// </summary>
        private bool isTheNodeInteresting(XmlNode node, bool allowDocumentType)
        {
            if (node == null)
            {
                return false;
            }
            if (node.NodeType == XmlNodeType.Comment)
            {
                return false;
            }
            else if (node.NodeType == XmlNodeType.Document)
            {
                if (allowDocumentType)
                {
                    return true;
                }
                throw new System.Exception("Application failure, a non recognised node type occured!");
            }
            else if (node.NodeType == XmlNodeType.CDATA)
            {
                return false;
            }
            else if (node.NodeType == XmlNodeType.SignificantWhitespace)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the two option attributes, then passes each known child section to its parser.
        /// Sections may appear in any order and more than once, since every parser appends to the
        /// shared lists.
        /// </summary>
        private void parseMetadataPolicyNode(XmlNode node)
        {
            if (!this.isTheNodeInteresting(node, false))
            {
                return;
            }
            if (node.Attributes != null)
            {
                // DefaultObject must be exactly string or rawValue. An element's Attributes
                // collection is not null even when it is empty, so this block always runs; a
                // missing attribute reads as string.Empty and throws, which makes both attributes
                // required.
                String defObjType = this.nodeToString(node.Attributes.GetNamedItem("DefaultObject"), true);
                if (defObjType.CompareTo("string") == 0)
                {
                    this.defaultObjToString = true;
                }
                else if (defObjType.CompareTo("rawValue") != 0)
                {
                    throw new ParseMetadataException("illegal class definiton (invalid attribute)", node);
                }

                // PhotoInfoCompat is lower-cased before the comparison, so Yes or NO are accepted,
                // while DefaultObject is compared case-sensitively.
                defObjType = this.nodeToString(node.Attributes.GetNamedItem("PhotoInfoCompat"), true).ToLower();
                if (defObjType.CompareTo("yes") == 0)
                {
                    this.photoInfoV1Compat = true;
                }
                else if (defObjType.CompareTo("no") != 0)
                {
                    throw new ParseMetadataException("illegal class definiton (invalid attribute)", node);
                }
            }
            if (node.HasChildNodes)
            {
                node = node.FirstChild;
                for (; node != null; node = node.NextSibling)
                {
                    Boolean metadataPolicy = false;

                    // Unknown elements and non-element nodes fall through to parseGenericNode, so
                    // an unrecognised section is ignored rather than rejected.
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        metadataPolicy = true;
                        if (node.Name.CompareTo("SourceGeneration") == 0)
                        {
                            this.parseSourceGenerationNode(node);
                        }
                        else if (node.Name.CompareTo("ImageTypes") == 0)
                        {
                            this.parseImageTypesNode(node);
                        }
                        else if (node.Name.CompareTo("Tags") == 0)
                        {
                            this.parseTagsNode(node);
                        }
                        else if (node.Name.CompareTo("Policies") == 0)
                        {
                            this.parsePoliciesNode(node);
                        }
                        else if (node.Name.CompareTo("Types") == 0)
                        {
                            this.parseTypesNode(node);
                        }
                        else if (node.Name.CompareTo("Translators") == 0)
                        {
                            this.parseTranslatorsNode(node);
                        }
                        else
                        {
                            metadataPolicy = false;
                        }
                    }
                    if (!metadataPolicy)
                    {
                        this.parseGenericNode(node);
                    }
                }
            }
        }

        /// <summary>
        /// Walks a subtree depth first and records nothing; it lets the section parsers pass over
        /// unknown content, and it still throws through isTheNodeInteresting if it meets a Document
        /// node.
        /// </summary>
        private void parseGenericNode(XmlNode node)
        {
            if (!this.isTheNodeInteresting(node, false))
            {
                return;
            }

            if (node.HasChildNodes)
            {
                node = node.FirstChild;
                for (; node != null; node = node.NextSibling)
                {
                    this.parseGenericNode(node);
                }
            }
        }

        /// <summary>
        /// Descends from the XmlDocument and gives each MetadataPolicy element it meets to
        /// parseMetadataPolicyNode, without descending further into it. A document with no such
        /// element leaves every list empty, validate succeeds on the empty lists, and load still
        /// returns a MetadataPolicy.
        /// </summary>
        private void parseXmlDom(XmlNode node)
        {
            if (!this.isTheNodeInteresting(node, true))
            {
                return;
            }
            if (node.Name.CompareTo("MetadataPolicy") == 0)
            {
                this.parseMetadataPolicyNode(node);
                return;
            }
            if (node.HasChildNodes)
            {
                node = node.FirstChild;
                for (; node != null; node = node.NextSibling)
                {
                    this.parseXmlDom(node);
                }
            }
        }

        /// <summary>
        /// Resolves names to indexes once parsing is done. The DataType names of tags and policies
        /// are looked up in types, which may register intrinsic runtime types along the way, and
        /// the Translator names in translators; an unresolved name throws. Each policy entry is
        /// then mapped to a tag index or, failing that, to a policy index offset by tags.Count, and
        /// the array becomes that policy's Fixup. Returns true or throws.
        /// </summary>
        private bool validate()
        {
            int i;
            // Without a Types or Translators section the lists start empty, so intrinsic types
            // still resolve and unknown names are refused below.
            if (this.types == null)
            {
                this.types = new DataTypes();
            }
            if (this.translators == null)
            {
                this.translators = new DataTranslators();
            }
            // fix-up the index for the tag datatype & translator 
            for (i = 0; i < this.tags.Count; i++)
            {
                // Setting DataTypeIdx or DataTranslatorIdx also clears the stored name, so after
                // this loop the names are gone, and a later validate on the same objects would
                // leave the indexes as they are.
                Tag tag = this.tags[i];
                String datatypeName = tag.DataTypeName;
                String datatranslatorName = tag.DataTranslatorName;
                if (!String.IsNullOrEmpty(datatypeName))
                {
                    int idx = this.types.find(datatypeName);
                    if (idx == -1)
                    {
                        throw new ParseMetadataException("Illegal data type" + datatypeName);
                    }
                    tag.DataTypeIdx = idx;
                }
                if (!String.IsNullOrEmpty(datatranslatorName))
                {
                    int idx = this.translators.find(datatranslatorName);
                    if (idx == -1)
                    {
                        throw new ParseMetadataException("Illegal data translator" + datatranslatorName);
                    }
                    tag.DataTranslatorIdx = idx;
                }
            }

            for (i = 0; i < this.policies.Count; i++)
            {
                Policy policy = this.policies[i];
                int count = policy.Count;
                // One slot for each PolicyElement, in the policy's own order, each holding an
                // index in a combined space of tags followed by policies.
                int[] fixupTagIndex = new int[count];
                DebugEx.Assert(fixupTagIndex != null, "Can not create array for validating polixy");
                String datatypeName = policy.DataTypeName;
                String datatranslatorName = policy.DataTranslatorName;
                if (!String.IsNullOrEmpty(datatranslatorName))
                {
                    int idx = this.translators.find(datatranslatorName);
                    if (idx == -1)
                    {
                        throw new ParseMetadataException("Illegal data translator" + datatranslatorName);
                    }
                    policy.DataTranslatorIdx = idx;
                }
                if (!String.IsNullOrEmpty(datatypeName))
                {
                    int idx = this.types.find(datatypeName);
                    if (idx == -1)
                    {
                        throw new ParseMetadataException("Illegal data type" + datatypeName);
                    }
                    policy.DataTypeIdx = idx;
                }
                for (int j = 0; j < count; j++)
                {
                    PolicyElement pe = (PolicyElement)policy.parseElement(j);
                    String tagname = pe.Name;
                    // A tag name wins when a tag and a policy share it. With 5 tags, an entry
                    // naming the policy at index 2 is stored as 2 + 5 = 7, so a value below
                    // tags.Count denotes a tag and any higher value a policy.
                    int idx = this.tags.find(tagname);
                    if (idx > -1)
                    {
                        fixupTagIndex[j] = idx;
                    }
                    if (idx == -1)
                    {
                        idx = this.policies.find(tagname);
                        if (idx > -1)
                        {
                            fixupTagIndex[j] = idx + this.tags.Count;
                        }
                    }
                    if (idx == -1)
                    {
                        throw new ParseMetadataException("Missing tag for policy: " + tagname);
                    }
                }
                policy.Fixup = fixupTagIndex;
            }
            return true;
        }

        private string filename;
        private System.IO.Stream stream;

        /// <summary>
        /// Replaces any stored file name; since a file name takes precedence, a stream given to the
        /// constructor is then ignored.
        /// </summary>
        internal MetadataPolicy load(string xmlFile)
        {
            this.filename = xmlFile;
            return this.load();
        }

        /// <summary>
        /// Reads the XML into an XmlDocument, parses it into the instance's lists, resolves
        /// references and packs the result. Returns null when neither a file name nor a stream was
        /// supplied; malformed XML surfaces as an exception from XmlDocument.Load, and schema
        /// errors as ParseMetadataException.
        /// </summary>
        internal MetadataPolicy load()
        {
            XmlDocument xmlDoc = new XmlDocument();
            if (xmlDoc == null)
            {
                return null;
            }
            if (this.filename != null)
            {
                XmlTextReader reader = new XmlTextReader(this.filename);
                if (reader == null)
                {
                    return null;
                }
                // With XmlResolver set to null the reader does not fetch external DTDs or entities
                // that the document references.
                reader.XmlResolver = null;
                // The finally closes the file reader even when Load throws.
                try
                {
                    xmlDoc.Load(reader);
                }
                finally
                {
                    reader.Close();
                }
            }
            else if (this.stream != null)
            {
                XmlTextReader reader = new XmlTextReader(this.stream);
                if (reader == null)
                {
                    return null;
                }
                reader.XmlResolver = null;
                xmlDoc.Load(reader);
                reader.Close();
            }
            else
            {
                return null;
            }
            // Parsing has to finish before validate, because a policy may name tags or policies
            // that appear later in the document.
            this.parseXmlDom(xmlDoc);
            if (!this.validate())
            {
                return null;
            }
            MetadataPolicy metadataPolicy = new MetadataPolicy(this.tags, this.policies);
            // Each list is handed over as built; validate made the Types and Translators lists
            // when their sections were empty. A source generator exists only if a
            // SourceGeneration class element was seen.
            DebugEx.Assert(metadataPolicy != null, "Can not create new MetadataPOlicy element.");
            metadataPolicy.SourceFiles = this.sourceGenerator;
            metadataPolicy.MimeList = this.mimes;
            metadataPolicy.DataTypesList = this.types;
            metadataPolicy.DataTranslatorsList = this.translators;
            metadataPolicy.DefaultObjectType = this.defaultObjToString;
            metadataPolicy.PhotoInfoV1Compat = this.photoInfoV1Compat;
            return metadataPolicy;
        }

        internal void writeSourceFiles(string[] filenames)
        {
        }
    }

    #endregion //Main entry class

    #region Support classes



    /// <summary>
    /// 
    /// </summary>
    internal class DataReadWriteAttributes : Flags
    {
        // used by tags and plicies
        internal const int always = 1; // always works
        /// <summary>
        /// Each value is a separate bit, from 1 to 64, and all is their sum, 0x7F = 127, which
        /// PolicyElement passes as the mask to Flags.fix.
        /// </summary>
        internal const int never = 2; // store never allows item to be read from file, read always allowed
        internal const int policyOnly = 4; // store can omit this value from store set
        internal const int previousOnly = 8; // store can carry this value from file to the new store
        /// <summary>
        /// missing and delete are not produced by the parsers in this document; delete is exposed
        /// as Policies.OVERWRITE_IF_NULL.
        /// </summary>
        internal const int missing = 16; // 
        internal const int immediate = 32; // a policy can allow immediate read only while it prevents to store
        internal const int delete = 64; // used for delete operation
        internal const int all = 0x7F; // just a rerpsentation of all values

        // this is a flag but no bit combinations are allowed
        // THis object is used as a bit wise flags manager (see Flag object )
        // all setting are stored as array of bits
        // a special awareness is hat one can not set in the same array bitwise match values
        // below are the choices for read and write behaviour for a particular tag
        // control is similar with the one provided by WIC PH
        // case 1 (next line)  : I can decode this tag or can encode this tag
        // case 2 (verbatim read): I can only decode this element (if I know it)
        // case 3 (Ok's policy) : I (ok) only remember my decision, Windows (default) will allow or prevent writing the tag
        // case 4 (remembering) : I never pull nor push this item, if I know about it
        // case 5 (can't live w/out): this policy fails if this tag is not present
        internal DataReadWriteAttributes(int initValues) : base(initValues)
        {
        }

    }
    #endregion //support classes

    #region "Element"

    /// <summary>
    /// parent structure to hold the attributes
    /// </summary>
    internal class Element
    {
        /// <summary>
        /// The name is the only data an entry has: for a TagElement it comes from the File Type
        /// attribute, and for a PolicyElement it is the Tag name that validate resolves.
        /// </summary>
        protected string name;
        internal string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }
    }

    /// <summary>
    /// 
    /// </summary>
    internal class PolicyElement : Element
    {
        // While the property is for value read and write
        //  * a default value is used
        //  * the default value implies a bitwise OR with a mininum value is allowed
        internal DataReadWriteAttributes readFlags = new DataReadWriteAttributes(DataReadWriteAttributes.always);
        /// <summary>
        /// Both flag objects start at always, so an entry with no explicit settings allows reading
        /// and writing; the setters pass every value through Flags.fix with the all mask.
        /// </summary>
        internal DataReadWriteAttributes writeFlags = new DataReadWriteAttributes(DataReadWriteAttributes.always);

        internal int ReadFlags
        {
            get
            {
                return this.readFlags.values;
            }
            set
            {
                this.readFlags.fix(value, DataReadWriteAttributes.all);
            }
        }

        internal int WriteFlags
        {
            get
            {
                return this.writeFlags.values;
            }
            set
            {
                this.writeFlags.fix(value, DataReadWriteAttributes.all);
            }
        }
    }

    /// <summary>
    /// 
    /// </summary>
    internal class TagElement : Element
    {
        /// <summary>
        /// One File entry of a Tag: path comes from the Path attribute, while varType and flags
        /// hold the ORed VarType and WicFlags children.
        /// </summary>
        private string path;
        private uint flags;
        private uint varType;

        internal string Path
        {
            get
            {
                return this.path;
            }
            set
            {
                this.path = value;
            }
        }

        internal uint Flags
        {
            get
            {
                return this.flags;
            }
            set
            {
                this.flags = value;
            }
        }

        internal uint VarType
        {
            get
            {
                return this.varType;
            }
            set
            {
                this.varType = value;
            }
        }
    }
    #endregion //Elements

    #region OneNode

    /// <summary>
    /// 
    /// </summary>
    public class BaseElementedNode : BaseNode
    {
        /// <summary>
        /// Storage for the entries of a Tag or Policy; entries are created through the overridable
        /// createElement, so each subclass decides which Element type goes into the list.
        /// </summary>
        protected System.Collections.ArrayList parseItems = new System.Collections.ArrayList();

        internal BaseElementedNode()
        {
        }

        internal int Count
        {
            get
            {
                return this.parseItems.Count;
            }
        }

        /// <summary>
        /// The result is cast to Element, and callers such as validate cast it further to
        /// PolicyElement; that holds because Policy.Add appends only PolicyElement objects and
        /// Tag.AddElement only TagElement objects.
        /// </summary>
        internal virtual Element parseElement(int idx)
        {
            return (Element)this.parseItems[idx];
        }

        /// <summary>
        /// Returns null for an empty name, which the Add methods of Policy and Tag turn into a
        /// false result.
        /// </summary>
        internal virtual Element createElement(String name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return null;
            }
            Element t = new Element();
            DebugEx.Assert(t != null, "Can not create new base element.");
            t.Name = name;
            return t;
        }

        internal void clearParseElements()
        {
            this.parseItems.Clear();
        }
    }
    
    #endregion

    #region SingleNodes

    /// <summary>
    /// Tags & policies
    /// </summary>
    public abstract class BasicTagNode : BaseElementedNode
    {
        // the names are used to store the name under which this entity (tag, datatype, datatranslator) is registered
        // dataTypeIdx and DataTranslatorIdx are the index into the list of resolved dependencies
        private int dataTypeIdx = -1;
        /// <summary>
        /// Both indexes start at -1 and stay there unless validate finds a name to resolve, so -1
        /// marks a tag or policy declared without that attribute.
        /// </summary>
        private string dataTypeName;
        private int dataTranslatorIdx = -1;
        private string dataTranslatorName;
        private System.Collections.Specialized.NameValueCollection values;

        /// <summary>
        /// The setter also discards the name, so once an index is set the name can no longer be
        /// read back.
        /// </summary>
        internal int DataTypeIdx
        {
            get
            {
                return this.dataTypeIdx;
            }
            set
            {
                this.dataTypeIdx = value;
                this.dataTypeName = null;
            }
        }
        internal int DataTranslatorIdx
        {
            get
            {
                return this.dataTranslatorIdx;
            }
            set
            {
                this.dataTranslatorIdx = value;
                this.dataTranslatorName = null;
            }
        }
        internal string DataTypeName
        {
            get
            {
                return this.dataTypeName;
            }
            set
            {
                this.dataTypeName = value;
            }
        }

        internal string DataTranslatorName
        {
            get
            {
                return this.dataTranslatorName;
            }
            set
            {
                this.dataTranslatorName = value;
            }
        }

        /// <summary>
        /// Values added under one key accumulate in the NameValueCollection, and Get then returns
        /// them joined with commas.
        /// </summary>
        internal void addKeyValue(String key, String value) // this is used to completely regprogram a tag
        {
            if (this.values == null)
            {
                this.values = new System.Collections.Specialized.NameValueCollection();
            }
            this.values.Add(key, value);
        }

        /// <summary>
        /// Returns string.Empty both when no extra attributes were stored and when the key is
        /// absent, so callers never receive null.
        /// </summary>
        public string getKeyedValue(String key)
        {
            try
            {
                if (this.values == null)
                {
                    return string.Empty;
                }
                String v = this.values.Get(key);
                if (v == null)
                {
                    v = string.Empty;
                }
                return v;
            }
            // the schema guarantees that this will not be thrown wojth this test but at least the code runs safe
            catch (System.Exception)
            {
                return string.Empty;
            }
        }

        protected BasicTagNode()
        {
        }
    }

    /// <summary>
    /// policy class 
    ///  
    /// </summary>
    public class Policy : BasicTagNode
    {
        /// <summary>
        /// Filled by validate with one combined tag-or-policy index per entry; it stays null until
        /// validate has run.
        /// </summary>
        private int[] fixupList;
        /// <summary>
        /// FirstOf is what a Verb of first, or no Verb at all, leaves in place.
        /// </summary>
        private PolicyVerb verb = PolicyVerb.FirstOf;
        internal PolicyVerb Verb
        {
            get
            {
                return this.verb;
            }
            set
            {
                this.verb = value;
            }
        }

        /// <summary>
        /// Creates a PolicyElement through createElement, applies both flags and appends it; an
        /// empty name returns false and adds nothing.
        /// </summary>
        internal bool Add(string n, int readAttribs, int writeAttribs)
        {
            PolicyElement te = (PolicyElement)createElement(n);
            if (te == null)
            {
                return false;
            }
            te.ReadFlags = readAttribs;
            te.WriteFlags = writeAttribs;
            parseItems.Add(te);
            return true;
        }

        /// <summary>
        /// Both accessors cast the element at index to PolicyElement and return one of its flag
        /// values; an index outside parseItems throws from the ArrayList.
        /// </summary>
        internal int readFlags(int index)
        {
            PolicyElement pe = (PolicyElement)this.parseElement(index);
            return pe.ReadFlags;
        }
        internal int writeFlags(int index)
        {
            PolicyElement pe = (PolicyElement)this.parseElement(index);
            return pe.WriteFlags;
        }


        /// <summary>
        /// This override makes the elements of a Policy PolicyElement objects, which Add, readFlags
        /// and validate rely on when they cast.
        /// </summary>
        internal override Element createElement(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return null;
            }
            PolicyElement t = new PolicyElement();
            DebugEx.Assert(t != null, "Can not create new Policy element.");
            t.Name = name;
            return t;
        }

        public int[] Fixup
        {
            get
            {
                return this.fixupList;
            }
            set
            {
                this.fixupList = value;
            }
        }
    }

    /// <summary>
    /// class to hold the information loaded from the Tag section of the metadata policy file
    /// Most of the methods provide read only access
    /// </summary>
    public class Tag : BasicTagNode // this class is a collection of tag files
    {


        // PMHTAG is a bitwise enum (some have co-existing attributes
        // There is an absolut limit to 32 such attributes
        private DataReadWriteAttributes readFlags = new DataReadWriteAttributes(0);
        /// <summary>
        /// Unlike PolicyElement, both flags start at 0 and are written through Flags.set, so a tag
        /// shows no permission until parseTagNode assigns one.
        /// </summary>
        private DataReadWriteAttributes writeFlags = new DataReadWriteAttributes(0);

        internal int ReadFlags
        {
            get
            {
                return this.readFlags.values;
            }
            set
            {
                this.readFlags.set(value);
            }
        }

        internal int WriteFlags
        {
            get
            {
                return this.writeFlags.values;
            }
            set
            {
                this.writeFlags.set(value);
            }
        }
        /// <summary>
        /// The element is appended before its fields are filled; returns false only for an empty
        /// name.
        /// </summary>
        internal bool AddElement(string n, string p, uint varType, uint flags)
        {
            TagElement te = (TagElement)createElement(n);
            if (te == null)
            {
                return false;
            }
            this.parseItems.Add(te);
            te.Path = p;
            te.Flags = flags;
            te.VarType = varType;
            return true;
        }

        /// <summary>
        /// This override makes the elements of a Tag TagElement objects, which AddElement relies on
        /// when it casts.
        /// </summary>
        internal override Element createElement(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return null;
            }
            TagElement t = new TagElement();
            DebugEx.Assert(t != null, "Can not create new tag element.");
            t.Name = name;
            return t;
        }
    }

    /// <summary>
    /// individual mime type representation
    /// </summary>
    internal class MimeNode : Microsoft.ImageMetadata.BaseNode
    {
        /// <summary>
        /// n is the mime string, g the GUID text kept as a string, d whether the ImageType carried
        /// a Default attribute, and a the optional AliasTo value, null when absent.
        /// </summary>
        internal MimeNode(String n, String g, bool d, String a)
        {
            this.Name = n;
            this.GUID = g;
            this.Default = d;
            this.Alias = a;
        }

        private String guid;
        private bool defType;
        private String aliasMime;

        /// <summary>
        /// 
        /// </summary>
        internal String GUID
        {
            get
            {
                return this.guid;
            }
            set
            {
                this.guid = value;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        internal bool Default
        {
            get
            {
                return this.defType;
            }
            set
            {
                this.defType = value;
            }
        }


        internal String Alias
        {
            get
            {
                return this.aliasMime;
            }
            set
            {
                this.aliasMime = value;
            }
        }


    }

    /// <summary>
    /// 
    /// </summary>
    internal class DataType : CodeNode
    {
        /// <summary>
        /// ns is null for a Types entry without Namespace, and is set by DataTypes.find for an
        /// intrinsic type it registers itself.
        /// </summary>
        internal DataType(string n, string ns)
        {
            this.Name = n;
            this.NameSpace = ns;
        }

    }

    /// <summary>
    /// 
    /// </summary>
    internal class DataTranslator : CodeNode
    {
        /// <summary>
        /// parseClassNode requires Namespace for translators, so entries built from the document
        /// always have ns.
        /// </summary>
        internal DataTranslator(string n, string ns)
        {
            this.Name = n;
            this.NameSpace = ns;
        }
    }
    #endregion //OneNode

    #region Multilist

    /// <summary>
    /// An ordered list of BaseNode items searched by name; items are only appended or replaced in
    /// place, so the indexes stored by validate keep pointing at the same entries.
    /// </summary>
    class Group
    {
        protected System.Collections.ArrayList items = new System.Collections.ArrayList();

        internal Group()
        {
            DebugEx.Assert(items != null, "Can not create base array for Group");
        }

        /// <summary>
        /// Reading past the end returns null instead of throwing, while writing past the end throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal BaseNode this[int index]
        {
            get
            {
                if (index < this.items.Count)
                {
                    return (BaseNode)this.items[index];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (index < this.items.Count)
                {
                    this.items[index] = value;
                }
                else
                {
                    throw new IndexOutOfRangeException("Invalid index for this type");
                }
            }
        }

        internal void Add(BaseNode item)
        {
            this.items.Add(item);
        }

        internal int Count
        {
            get
            {
                return this.items.Count;
            }
        }

        /// <summary>
        /// True when the group holds at least one item.
        /// </summary>
        internal bool Valid
        {
            get
            {
                if (this.items.Count <= 0)
                {
                    return false;
                }
                return true;
            }

        }

        /// <summary>
        /// Linear search for the first item whose Name matches by String.CompareTo, which compares
        /// using the current culture; returns -1 when none matches.
        /// </summary>
        internal virtual int find(string name)
        {
            for (int i = 0; i < Count; i++)
            {
                // explicit type is not needed because we take advantage of the passed in index to dtremine the type
                BaseNode n = this[i];
                if (n.Name.CompareTo(name) == 0)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    internal class CodeGroup : Group
    {
        /// <summary>
        /// Delegates to Group.find unchanged; DataTypes overrides this with its fallback for
        /// runtime types.
        /// </summary>
        internal override int find(string name)
        {
            return base.find(name);
        }
    }

    /// <summary>
    /// 
    /// </summary>
    internal class DataTypes : CodeGroup
    {
        /// <summary>
        /// new hides the base indexer and casts its result to DataType; an index past the end still
        /// yields null from the base.
        /// </summary>
        internal new DataType this[int index]
        {
            get
            {
                return (DataType)base[index];
            }
        }

        // match data type
        // an ugroovy part is the fact that intrinsic data types need not be registered
        internal override int find(string name)
        {
            // Declared types are searched first, so a Type element whose name matches a runtime
            // type takes precedence over it.
            int idx = base.find(name);
            if (idx > -1)
            {
                return idx;
            }
            // at this point this is a special case where the data type has not be registered
            // this is intrinsic
            String namesp = string.Empty;
            // A name not declared in the Types section is accepted when the runtime can resolve
            // it, a short name such as Int32 within the "System" namespace. The name is then
            // registered here, so later lookups find it through base.find.
            Type t = Type.GetType(name);
            // A name that resolves on the first attempt is stored without System being added as
            // its namespace.
            if (t == null)
            {
                namesp = "System";
                t = Type.GetType(namesp + "." + name);
            }
            if (t == null)
            {
                return -1;
            }

            // Registering appends to the end, so the new entry's index is Count - 1, and indexes
            // already handed out do not change.
            DataType dt = new DataType(name, namesp);
            DebugEx.Assert(dt != null, "Can not create intrinsic datatype");
            Add(dt);
            return Count - 1; // return index of last element
        }
    }
    /// <summary>
    /// 
    /// </summary>
    internal class DataTranslators : CodeGroup
    {
        /// <summary>
        /// There is no runtime fallback here: a translator name has to match a Translator element,
        /// or validate throws.
        /// </summary>
        internal new DataTranslator this[int index]
        {
            get
            {
                return (DataTranslator)base[index];
            }
        }
    }
    /// <summary>
    /// 
    /// </summary>
    internal class Policies : Group
    {
        // Names under which MetadataPolicy reads the DataReadWriteAttributes values.
        internal const int READONLY = DataReadWriteAttributes.never;
        internal const int PAY_FORWARD = DataReadWriteAttributes.policyOnly;
        internal const int NOT_NULL = DataReadWriteAttributes.previousOnly;
        internal const int IGNORE_IF_NULL = DataReadWriteAttributes.always;
        internal const int OVERWRITE_IF_NULL = DataReadWriteAttributes.delete;
        internal const int IMMEDIATE = DataReadWriteAttributes.immediate;

        /// <summary>
        /// Casts the base item to Policy; an index past the end yields null.
        /// </summary>
        internal new Policy this[int index]
        {
            get
            {
                return (Policy)base[index];
            }
        }
    }
    /// <summary>
    /// 
    /// </summary>
    internal class Tags : Group
    {
        /// <summary>
        /// Casts the base item to Tag; validate uses this indexer and tags.Count as the start of
        /// the policy range in Fixup.
        /// </summary>
        internal new Tag this[int index]
        {
            get
            {
                return (Tag)base[index];
            }
        }
    }
    /// <summary>
    /// 
    /// </summary>
    internal class Mimes : Group
    {
        /// <summary>
        /// Casts the base item to MimeNode; entries keep the document order of the ImageType
        /// elements.
        /// </summary>
        internal new MimeNode this[int index]
        {
            get
            {
                return (MimeNode)base[index];
            }
        }
    }
    #endregion //Multilist
}
