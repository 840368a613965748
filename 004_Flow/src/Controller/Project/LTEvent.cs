/*
 * Maps the XML layout of an event data file whose root element is NOCData onto plain classes, so
 * that XmlSerializer can read such a file into an LTEvent graph and write it back out. LTEvent
 * holds scalar header values plus container objects. Most containers wrap one List whose property
 * carries XmlElement, so the items appear as repeated sibling elements directly inside the
 * container element, with no extra wrapper. Subject records occur both under the top-level
 * Subjects element and under each SubjectGroup's SubjectList. The classes hold no logic or shared
 * state; their whole contract is the element names given in the attributes.
 */
using System;
using System.Xml.Serialization;

namespace Flow.Controller.Project {


    /// <summary>
    /// One person record. It is reused by LTSubjects and by SubjectList. When the record is nested,
    /// the enclosing property's XmlElement name decides the tag. The XmlRoot name only applies when
    /// a subject is serialized on its own.
    /// </summary>
    [XmlRoot(ElementName = "Subject")]
    public class LTSubject {
        [XmlElement(ElementName = "Key")]
        public string Key { get; set; }
        /// <summary>
        /// Typed as int, so XmlSerializer must parse the text. Text that is not an integer,
        /// including an empty element, makes deserialization throw instead of yielding 0. An absent
        /// element leaves the value at 0.
        /// </summary>
        [XmlElement(ElementName = "AlphaNumber")]
        public int AlphaNumber { get; set; }
        [XmlElement(ElementName = "StudentId")]
        public string StudentId { get; set; }
        [XmlElement(ElementName = "PatronNumber")]
        public string PatronNumber { get; set; }
        [XmlElement(ElementName = "Courtesy")]
        public string Courtesy { get; set; }
        [XmlElement(ElementName = "LastName")]
        public string LastName { get; set; }
        [XmlElement(ElementName = "FirstName")]
        public string FirstName { get; set; }
        [XmlElement(ElementName = "Grade")]
        public string Grade { get; set; }
        [XmlElement(ElementName = "Homeroom")]
        public string Homeroom { get; set; }
        [XmlElement(ElementName = "TeacherNumber")]
        public string TeacherNumber { get; set; }
        [XmlElement(ElementName = "TeacherName")]
        public string TeacherName { get; set; }
        [XmlElement(ElementName = "Period")]
        public string Period { get; set; }
        [XmlElement(ElementName = "Track")]
        public string Track { get; set; }
        [XmlElement(ElementName = "Address")]
        public string Address { get; set; }
        [XmlElement(ElementName = "City")]
        public string City { get; set; }
        [XmlElement(ElementName = "State")]
        public string State { get; set; }
        [XmlElement(ElementName = "PostalCode")]
        public string PostalCode { get; set; }
        /// <summary>
        /// The birth date is kept as three separate strings rather than a DateTime. No range or
        /// format check happens on load, and a value like "13" for the month is accepted as is.
        /// </summary>
        [XmlElement(ElementName = "BirthMonth")]
        public string BirthMonth { get; set; }
        [XmlElement(ElementName = "BirthDay")]
        public string BirthDay { get; set; }
        [XmlElement(ElementName = "BirthYear")]
        public string BirthYear { get; set; }
        [XmlElement(ElementName = "AdminCDNumber")]
        public string AdminCDNumber { get; set; }
        [XmlElement(ElementName = "BusNumber")]
        public string BusNumber { get; set; }
        [XmlElement(ElementName = "LockerNumber")]
        public string LockerNumber { get; set; }
        [XmlElement(ElementName = "SchoolDefinedField")]
        public string SchoolDefinedField { get; set; }
        [XmlElement(ElementName = "Staff")]
        public string Staff { get; set; }
        [XmlElement(ElementName = "MagicRetakeNumber")]
        public string MagicRetakeNumber { get; set; }
        /// <summary>
        /// XmlSerializer reads this as an xs:boolean, so only true, false, 1 or 0 are valid. Other
        /// text throws, and a missing element leaves it false.
        /// </summary>
        [XmlElement(ElementName = "ImageExists")]
        public bool ImageExists { get; set; }
        [XmlElement(ElementName = "DIBarcode")]
        public string DIBarcode { get; set; }
        [XmlElement(ElementName = "ModifiedPatronNumber")]
        public string ModifiedPatronNumber { get; set; }
        [XmlElement(ElementName = "EmergencyFirstName")]
        public string EmergencyFirstName { get; set; }
        [XmlElement(ElementName = "EmergencyLastName")]
        public string EmergencyLastName { get; set; }
        [XmlElement(ElementName = "EmergencyPhone")]
        public string EmergencyPhone { get; set; }
        [XmlElement(ElementName = "Guardian1FirstName")]
        public string Guardian1FirstName { get; set; }
        [XmlElement(ElementName = "Guardian1LastName")]
        public string Guardian1LastName { get; set; }
        [XmlElement(ElementName = "Guardian1Phone")]
        public string Guardian1Phone { get; set; }
        [XmlElement(ElementName = "Guardian2FirstName")]
        public string Guardian2FirstName { get; set; }
        [XmlElement(ElementName = "Guardian2LastName")]
        public string Guardian2LastName { get; set; }
        [XmlElement(ElementName = "Guardian2Phone")]
        public string Guardian2Phone { get; set; }
        [XmlElement(ElementName = "Role")]
        public string Role { get; set; }
        /// <summary>
        /// Along with ColumnPosition and Sequence, these are the only integer placement values on a
        /// subject. All default to 0 when their elements are absent, so 0 cannot be told apart from
        /// unset.
        /// </summary>
        [XmlElement(ElementName = "RowPosition")]
        public int RowPosition { get; set; }
        [XmlElement(ElementName = "ColumnPosition")]
        public int ColumnPosition { get; set; }
        [XmlElement(ElementName = "Sequence")]
        public int Sequence { get; set; }
    }

    /// <summary>
    /// Container for the top-level subject roster. It has the same shape as SubjectList but is
    /// bound to a different element name on its parent.
    /// </summary>
    [XmlRoot(ElementName = "Subjects")]
    public class LTSubjects {
        /// <summary>
        /// Because XmlElement is on a List, each subject is a direct Subject child, as in Subjects
        /// containing Subject, Subject, Subject, with no inner wrapper element.
        /// </summary>
        [XmlElement(ElementName = "Subject")]
        public System.Collections.Generic.List<LTSubject> Subject { get; set; }
    }

    /// <summary>
    /// A Type/Value pair attached to a SubjectGroup. The Type values correspond to entries that
    /// SubjectGroupAliasTypeList can describe.
    /// </summary>
    [XmlRoot(ElementName = "GroupAlias")]
    public class GroupAlias {
        [XmlElement(ElementName = "Type")]
        public string Type { get; set; }
        [XmlElement(ElementName = "Value")]
        public string Value { get; set; }
    }

    [XmlRoot(ElementName = "GroupAliasList")]
    public class GroupAliasList {
        [XmlElement(ElementName = "GroupAlias")]
        public System.Collections.Generic.List<GroupAlias> GroupAlias { get; set; }
    }

	/// <summary>
	/// The subjects belonging to one SubjectGroup, held as full LTSubject records rather than keys.
	/// </summary>
	[XmlRoot(ElementName = "SubjectList")]
	public class SubjectList {
		[XmlElement(ElementName = "Subject")]
		public System.Collections.Generic.List<LTSubject> Subject { get; set; }
    }

	/// <summary>
	/// A named grouping of subjects. It carries its own members, additional values and aliases, and
	/// all of them are optional child elements that stay null when absent.
	/// </summary>
	[XmlRoot(ElementName = "SubjectGroup")]
	public class SubjectGroup {
		/// <summary>
		/// Property order here fixes the child element order when XmlSerializer writes a group.
		/// Reading does not need this order, but any written file follows it.
		/// </summary>
		[XmlElement(ElementName = "GroupAdditionalValueList")]
		public GroupAdditionalValueList GroupAdditionalValueList { get; set; }
		[XmlElement(ElementName = "SubjectList")]
		public SubjectList SubjectList { get; set; }
		[XmlElement(ElementName = "GroupKey")]
		public string GroupKey { get; set; }
		[XmlElement(ElementName = "GroupType")]
		public string GroupType { get; set; }
		[XmlElement(ElementName = "GroupName")]
		public string GroupName { get; set; }
		/// <summary>
		/// Parsed as an xs:boolean, so a missing Active element yields false, meaning inactive.
		/// </summary>
		[XmlElement(ElementName = "Active")]
		public bool Active { get; set; }
		[XmlElement(ElementName = "GroupAliasList")]
		public GroupAliasList GroupAliasList { get; set; }
	}

	/// <summary>
	/// Like GroupAlias, a Type/Value pair. Its Type codes match the entries in
	/// SubjectGroupAdditionalValueTypeList.
	/// </summary>
	[XmlRoot(ElementName = "GroupAdditionalValue")]
	public class GroupAdditionalValue {
		[XmlElement(ElementName = "Type")]
		public string Type { get; set; }
		[XmlElement(ElementName = "Value")]
		public string Value { get; set; }
	}

	[XmlRoot(ElementName = "GroupAdditionalValueList")]
	public class GroupAdditionalValueList {
		[XmlElement(ElementName = "GroupAdditionalValue")]
		public System.Collections.Generic.List<GroupAdditionalValue> GroupAdditionalValue { get; set; }
	}

	/// <summary>
	/// Wraps every SubjectGroup of the event as repeated SubjectGroup children.
	/// </summary>
	[XmlRoot(ElementName = "SubjectGroupList")]
	public class SubjectGroupList {
		[XmlElement(ElementName = "SubjectGroup")]
		public System.Collections.Generic.List<SubjectGroup> SubjectGroup { get; set; }
	}

	/// <summary>
	/// Inside this namespace, the name Attribute binds to this class and not to System.Attribute.
	/// Namespace members take precedence over types brought in by using directives. Code here that
	/// needs the framework type must write System.Attribute.
	/// </summary>
	[XmlRoot(ElementName = "Attribute")]
	public class Attribute {
		[XmlElement(ElementName = "Type")]
		public string Type { get; set; }
		[XmlElement(ElementName = "Value")]
		public string Value { get; set; }
	}

	[XmlRoot(ElementName = "AttributeList")]
	public class AttributeList {
		[XmlElement(ElementName = "Attribute")]
		public System.Collections.Generic.List<Attribute> Attribute { get; set; }
	}

	/// <summary>
	/// A product choice with a Type code and a free-form list of Type/Value attributes.
	/// </summary>
	[XmlRoot(ElementName = "Product")]
	public class Product {
		[XmlElement(ElementName = "Type")]
		public string Type { get; set; }
		[XmlElement(ElementName = "AttributeList")]
		public AttributeList AttributeList { get; set; }
	}

	[XmlRoot(ElementName = "ProductsSelected")]
	public class ProductsSelected {
		/// <summary>
		/// Holds a single Product rather than a list, so ProductsSelected models exactly one
		/// selected product element.
		/// </summary>
		[XmlElement(ElementName = "Product")]
		public Product Product { get; set; }
	}

	/// <summary>
	/// The remaining lookup types each pair a Type code with a human-readable Description. They
	/// share a shape but are kept as separate classes because each is bound to its own element
	/// name.
	/// </summary>
	[XmlRoot(ElementName = "SubjectGroupType")]
	public class SubjectGroupType {
		[XmlElement(ElementName = "Type")]
		public string Type { get; set; }
		[XmlElement(ElementName = "Description")]
		public string Description { get; set; }
	}

	[XmlRoot(ElementName = "SubjectGroupTypeList")]
	public class SubjectGroupTypeList {
		[XmlElement(ElementName = "SubjectGroupType")]
		public System.Collections.Generic.List<SubjectGroupType> SubjectGroupType { get; set; }
	}

	[XmlRoot(ElementName = "SubjectGroupAliasType")]
	public class SubjectGroupAliasType {
		[XmlElement(ElementName = "Type")]
		public string Type { get; set; }
		[XmlElement(ElementName = "Description")]
		public string Description { get; set; }
	}

	[XmlRoot(ElementName = "SubjectGroupAliasTypeList")]
	public class SubjectGroupAliasTypeList {
		[XmlElement(ElementName = "SubjectGroupAliasType")]
		public System.Collections.Generic.List<SubjectGroupAliasType> SubjectGroupAliasType { get; set; }
	}

	[XmlRoot(ElementName = "SubjectGroupAdditionalValueType")]
	public class SubjectGroupAdditionalValueType {
		[XmlElement(ElementName = "Type")]
		public string Type { get; set; }
		[XmlElement(ElementName = "Description")]
		public string Description { get; set; }
	}

	[XmlRoot(ElementName = "SubjectGroupAdditionalValueTypeList")]
	public class SubjectGroupAdditionalValueTypeList {
		[XmlElement(ElementName = "SubjectGroupAdditionalValueType")]
		public System.Collections.Generic.List<SubjectGroupAdditionalValueType> SubjectGroupAdditionalValueType { get; set; }
	}

	/// <summary>
	/// Describes a role code. LTSubject.Role stores the code as a plain string with no link
	/// enforced to this list.
	/// </summary>
	[XmlRoot(ElementName = "SubjectRole")]
	public class SubjectRole {
		[XmlElement(ElementName = "Type")]
		public string Type { get; set; }
		[XmlElement(ElementName = "Description")]
		public string Description { get; set; }
	}

	[XmlRoot(ElementName = "SubjectRoleList")]
	public class SubjectRoleList {
		[XmlElement(ElementName = "SubjectRole")]
		public System.Collections.Generic.List<SubjectRole> SubjectRole { get; set; }
	}

    /// <summary>
    /// The document root. The XmlRoot name NOCData, not the class name, is what XmlSerializer
    /// expects as the outermost element when deserializing an LTEvent.
    /// </summary>
    [XmlRoot(ElementName = "NOCData")]
    public class LTEvent {
        [XmlElement(ElementName = "DataDictionary")]
        public DataDictionary DataDictionary { get; set; }
        [XmlElement(ElementName = "EncryptionLevel")]
        public string EncryptionLevel { get; set; }
        /// <summary>
        /// Kept as a string, so no date parsing or culture rules apply on load. Any text is
        /// accepted and passed through unchanged.
        /// </summary>
        [XmlElement(ElementName = "FileCreateDateTime")]
        public string FileCreateDateTime { get; set; }
        [XmlElement(ElementName = "EventSequence")]
        public string EventSequence { get; set; }
        [XmlElement(ElementName = "ApoId")]
        public string ApoId { get; set; }
        [XmlElement(ElementName = "BookingProgram")]
        public string BookingProgram { get; set; }
        [XmlElement(ElementName = "BookingSubProgram")]
        public string BookingSubProgram { get; set; }
        [XmlElement(ElementName = "AccountName")]
        public string AccountName { get; set; }
        [XmlElement(ElementName = "Territory")]
        public string Territory { get; set; }
        [XmlElement(ElementName = "JobNumber")]
        public string JobNumber { get; set; }
        [XmlElement(ElementName = "PaymentMethod")]
        public string PaymentMethod { get; set; }
        [XmlElement(ElementName = "SortOrder")]
        public string SortOrder { get; set; }
        /// <summary>
        /// Parsed as an xs:boolean, and it defaults to false when the element is missing.
        /// </summary>
        [XmlElement(ElementName = "PrismEnabled")]
        public bool PrismEnabled { get; set; }
        [XmlElement(ElementName = "CameraType")]
        public string CameraType { get; set; }
        /// <summary>
        /// This and the next four counts are ints. An absent element reads as 0, and non-numeric
        /// text throws during deserialization.
        /// </summary>
        [XmlElement(ElementName = "Poses")]
        public int Poses { get; set; }
        [XmlElement(ElementName = "Packages")]
        public int Packages { get; set; }
        [XmlElement(ElementName = "Options")]
        public int Options { get; set; }
        [XmlElement(ElementName = "Backgrounds")]
        public int Backgrounds { get; set; }
        [XmlElement(ElementName = "Looks")]
        public int Looks { get; set; }
        [XmlElement(ElementName = "ProgramCode")]
        public string ProgramCode { get; set; }
        [XmlElement(ElementName = "PoseSet")]
        public string PoseSet { get; set; }
        [XmlElement(ElementName = "ServiceUpgrade")]
        public string ServiceUpgrade { get; set; }
        [XmlElement(ElementName = "NameOnProductUpgrade")]
        public string NameOnProductUpgrade { get; set; }
        [XmlElement(ElementName = "AlphaStatus")]
        public string AlphaStatus { get; set; }
        /// <summary>
        /// Integer version fields. The same parsing rules apply: missing means 0, and malformed
        /// text fails the whole load.
        /// </summary>
        [XmlElement(ElementName = "BarcodeReleaseVersion")]
        public int BarcodeReleaseVersion { get; set; }
        [XmlElement(ElementName = "BarcodeEngineVersion")]
        public int BarcodeEngineVersion { get; set; }
        [XmlElement(ElementName = "BarcodeLineQuantity")]
        public int BarcodeLineQuantity { get; set; }
        [XmlElement(ElementName = "SourceSystem")]
        public string SourceSystem { get; set; }
        /// <summary>
        /// Top-level roster, distinct from the per-group SubjectList copies. The same subject can
        /// appear both here and inside one or more SubjectGroup elements.
        /// </summary>
        [XmlElement(ElementName = "Subjects")]
        public LTSubjects Subjects { get; set; }
        /// <summary>
        /// Null when the file has no SubjectGroupList element. Callers must check before walking
        /// SubjectGroup.
        /// </summary>
        [XmlElement(ElementName = "SubjectGroupList")]
        public SubjectGroupList SubjectGroupList { get; set; }
        [XmlElement(ElementName = "ProductsSelected")]
        public ProductsSelected ProductsSelected { get; set; }
        [XmlElement(ElementName = "SubjectGroupTypeList")]
        public SubjectGroupTypeList SubjectGroupTypeList { get; set; }
        [XmlElement(ElementName = "SubjectGroupAliasTypeList")]
        public SubjectGroupAliasTypeList SubjectGroupAliasTypeList { get; set; }
        [XmlElement(ElementName = "SubjectGroupAdditionalValueTypeList")]
        public SubjectGroupAdditionalValueTypeList SubjectGroupAdditionalValueTypeList { get; set; }
        [XmlElement(ElementName = "SubjectRoleList")]
        public SubjectRoleList SubjectRoleList { get; set; }
    }

    /// <summary>
    /// Has no XmlRoot or XmlElement attributes, so a serializer that follows property names uses
    /// the camel-case names exactly as declared. It is not part of the NOCData tree.
    /// </summary>
    public class LTUploadFile {
        public string bucketName {get;set;}
        public string objectKey {get;set;}
        /// <summary>
        /// Holds a URL as plain text, with no validation. uploadHttpMethod is likewise an unchecked
        /// string paired with it.
        /// </summary>
        public string signedURL {get;set;}
        public string uploadHttpMethod {get;set;}
    }
}
