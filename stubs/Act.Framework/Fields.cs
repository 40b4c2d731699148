// Stand-in for the CRM's data-access assemblies, written from the callers in 001_ObriNia and
// 002_ObriNia: field definitions, the records that hold field values, and facts about the
// database file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Act.Framework.CustomEntities;
using Act.Framework.MutableEntities;
using Act.Framework.PickLists;

namespace Act.Framework.Database
{
	/// <summary>
	/// The data type of a field's values.
	/// </summary>
	public enum FieldDataType
	{
		Character,
		Number,
		YesNo,
		DateTime
	}

	/// <summary>
	/// A field's definition as the database file states it.
	/// </summary>
	public class FieldDescriptor
	{
		internal FieldDescriptor(XElement field)
		{
			TableName = (string)field.Attribute("table");
			ColumnName = (string)field.Attribute("column");
			Attributes = new List<FieldDescriptorAttribute>();
			if (field.Attribute("picklist") != null)
			{
				Attributes.Add(new PickListAttribute(field));
			}
		}

		/// <summary>The field's name: TABLE.COLUMN.</summary>
		public string Name
		{
			get { return TableName + "." + ColumnName; }
		}
		/// <summary>The table that holds the field.</summary>
		public string TableName { get; private set; }
		/// <summary>The field's column.</summary>
		public string ColumnName { get; private set; }
		/// <summary>The field's attributes: its pick list, where it has one.</summary>
		public List<FieldDescriptorAttribute> Attributes { get; private set; }
	}

	/// <summary>
	/// An attribute of a field.
	/// </summary>
	public abstract class FieldDescriptorAttribute
	{
		/// <summary>What the attribute describes.</summary>
		public FieldProperty FieldProperty { get; protected set; }
	}

	/// <summary>
	/// The pick list of a field.
	/// </summary>
	public class PickListAttribute : FieldDescriptorAttribute
	{
		internal PickListAttribute(XElement field)
		{
			FieldProperty = FieldProperty.PickList;
			PickListID = (Guid)field.Attribute("picklist");
			PickListType = (PickListType)Enum.Parse(typeof(PickListType), (string)field.Attribute("picklisttype"));
			ShowDescription = (bool?)field.Attribute("showdescription") ?? false;
			IsMultiSelect = (bool?)field.Attribute("multiselect") ?? false;
		}

		/// <summary>True where several items of the list may be chosen.</summary>
		public bool IsMultiSelect { get; private set; }
		/// <summary>The pick list's ID.</summary>
		public Guid PickListID { get; private set; }
		/// <summary>The type of the list's items.</summary>
		public PickListType PickListType { get; private set; }
		/// <summary>True where the list shows its items' descriptions.</summary>
		public bool ShowDescription { get; private set; }
	}

	/// <summary>
	/// The fields of one record type or custom sub-entity.
	/// </summary>
	public class FieldDescriptorCollection : List<FieldDescriptor>
	{
		internal FieldDescriptorCollection(IEnumerable<FieldDescriptor> fields) : base(fields)
		{
		}
	}

	/// <summary>
	/// Gives the field definitions of record types and custom sub-entities.
	/// </summary>
	public class FieldManager
	{
		private readonly ActFramework framework;

		internal FieldManager(ActFramework framework)
		{
			this.framework = framework;
		}

		/// <summary>
		/// The fields of a record type, whose table is TBL_ and the type's name.
		/// </summary>
		public FieldDescriptorCollection GetFields(RecordType recordType)
		{
			return GetFields("TBL_" + recordType.ToString().ToUpperInvariant());
		}

		/// <summary>
		/// The fields of a custom sub-entity.
		/// </summary>
		public FieldDescriptorCollection GetFields(CustomEntityDescriptor customEntity)
		{
			return GetFields(customEntity.TableName);
		}

		private FieldDescriptorCollection GetFields(string table)
		{
			return new FieldDescriptorCollection(framework.FieldDefinitions(table).Select(f => new FieldDescriptor(f)));
		}
	}

	/// <summary>
	/// Facts about the database file of the session.
	/// </summary>
	public class ActDatabase
	{
		private readonly ActFramework framework;

		internal ActDatabase(ActFramework framework)
		{
			this.framework = framework;
		}

		/// <summary>The file's size in MB.</summary>
		public double DatabaseActualSize
		{
			get { return new FileInfo(framework.DatabaseFile).Length / 1048576.0; }
		}
		/// <summary>The file's full path.</summary>
		public string DatabasePath
		{
			get { return framework.DatabaseFile; }
		}
		/// <summary>The database engine, as the file states it.</summary>
		public string Engine
		{
			get { return (string)framework.Database.Root.Attribute("engine"); }
		}
		/// <summary>This machine's name.</summary>
		public string Machine
		{
			get { return Environment.MachineName; }
		}
		/// <summary>The schema version, as the file states it.</summary>
		public string SchemaVersion
		{
			get { return (string)framework.Database.Root.Attribute("schemaversion"); }
		}
	}
}

namespace Act.Framework.ComponentModel
{
	using Act.Framework.Database;

	/// <summary>
	/// A field that reads its value from a record.
	/// </summary>
	public class DBFieldDescriptor : FieldDescriptor
	{
		internal DBFieldDescriptor(XElement field) : base(field)
		{
			DisplayName = (string)field.Attribute("display");
			ACTFieldType = (FieldDataType)Enum.Parse(typeof(FieldDataType), (string)field.Attribute("type"));
		}

		/// <summary>The name shown for the field.</summary>
		public string DisplayName { get; private set; }
		/// <summary>The data type of the field's values.</summary>
		public FieldDataType ACTFieldType { get; private set; }

		/// <summary>
		/// Returns the record's value typed by the field's data type, or null where the record
		/// has none.
		/// </summary>
		public object GetValue(object record)
		{
			string value = (string)((MutableEntity)record).Element.Attribute(ColumnName);
			if (value == null)
			{
				return null;
			}
			switch (ACTFieldType)
			{
				case FieldDataType.DateTime:
					return DateTime.Parse(value, CultureInfo.InvariantCulture);
				case FieldDataType.Number:
					return double.Parse(value, CultureInfo.InvariantCulture);
				case FieldDataType.YesNo:
					return value == "1";
				default:
					return value;
			}
		}
	}
}

namespace Act.Framework.MutableEntities
{
	using Act.Framework.ComponentModel;

	/// <summary>
	/// A record of the database: its values are the attributes of its element, by column.
	/// </summary>
	public abstract class MutableEntity
	{
		internal readonly ActFramework Framework;
		internal readonly XElement Element;

		internal MutableEntity(ActFramework framework, XElement element)
		{
			Framework = framework;
			Element = element;
		}

		internal Guid Id
		{
			get { return (Guid)Element.Attribute("id"); }
		}

		/// <summary>
		/// The IDs of the records that the attribute name links to.
		/// </summary>
		internal List<Guid> Links(string name)
		{
			string links = (string)Element.Attribute(name) ?? "";
			return links.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Guid.Parse).ToList();
		}

		internal void SetLinks(string name, IEnumerable<Guid> ids)
		{
			Element.SetAttributeValue(name, string.Join(" ", ids));
		}

		/// <summary>
		/// Saves the record, so that later calls of the session and the next LogOn see it.
		/// </summary>
		public void Update()
		{
			Framework.Save(Element);
		}
	}

	/// <summary>
	/// A field whose value can be set on a record.
	/// </summary>
	public class MutableEntityFieldDescriptor : DBFieldDescriptor
	{
		internal MutableEntityFieldDescriptor(XElement field) : base(field)
		{
		}

		/// <summary>
		/// Sets the record's value; the record keeps it once it is updated.
		/// </summary>
		public void SetValue(object record, object value)
		{
			((MutableEntity)record).Element.SetAttributeValue(ColumnName, Convert.ToString(value, CultureInfo.InvariantCulture));
		}
	}
}

namespace Act.Framework.PickLists
{
	/// <summary>
	/// The type of a pick list's items.
	/// </summary>
	public enum PickListType
	{
		Character,
		Number
	}
}

namespace Act.Framework.CustomEntities
{
	/// <summary>
	/// A custom sub-entity that the database file declares, with its own table.
	/// </summary>
	public class CustomEntityDescriptor
	{
		internal CustomEntityDescriptor(string tableName)
		{
			TableName = tableName;
		}

		internal string TableName { get; private set; }
	}

	/// <summary>
	/// Gives the custom sub-entities of the database.
	/// </summary>
	public class CustomEntityManager
	{
		private readonly ActFramework framework;

		internal CustomEntityManager(ActFramework framework)
		{
			this.framework = framework;
		}

		/// <summary>
		/// The sub-entities that the file declares; an empty array where there are none.
		/// </summary>
		public CustomEntityDescriptor[] GetCustomSubEntities()
		{
			return framework.Records("subentity").Select(e => new CustomEntityDescriptor((string)e.Attribute("table"))).ToArray();
		}
	}
}
