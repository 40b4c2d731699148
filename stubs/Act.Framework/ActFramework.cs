// Stand-in for the CRM's data-access assemblies (Act.Framework, Act.Shared.Collections), written
// from the callers in 001_ObriNia and 002_ObriNia. It is not the CRM: it holds only the members
// those callers use, and answers them from one database file, plain XML, that LogOn reads and
// Update writes back. The README gives the file's shape.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Act.Framework.Activities;
using Act.Framework.Companies;
using Act.Framework.ComponentModel;
using Act.Framework.Contacts;
using Act.Framework.CustomEntities;
using Act.Framework.Database;
using Act.Framework.Groups;
using Act.Framework.Histories;
using Act.Framework.MutableEntities;
using Act.Framework.Notes;
using Act.Framework.Opportunities;
using Act.Framework.SupplementalFiles;

namespace Act.Framework
{
	/// <summary>
	/// A session on one database file, from LogOn to LogOff.
	/// </summary>
	public class ActFramework
	{
		internal XDocument Database;
		internal string DatabaseFile;

		/// <summary>
		/// Creates a framework that is not logged on.
		/// </summary>
		public ActFramework()
		{
			Activities = new ActivityManager(this);
			Companies = new CompanyManager(this);
			Contacts = new ContactManager(this);
			Groups = new GroupManager(this);
			Histories = new HistoryManager(this);
			Notes = new NoteManager(this);
			Opportunities = new OpportunityManager(this);
			Fields = new FieldManager(this);
			CustomEntities = new CustomEntityManager(this);
			ActDatabase = new ActDatabase(this);
			SupplementalFileManager = new SupplementalFileManager();
		}

		/// <summary>
		/// Opens the database file for the user with that name and password. Throws for a missing
		/// file and for a name and password that no user in the file has; the session open before
		/// stays as it was.
		/// </summary>
		public void LogOn(string padFilePath, string userName, string password)
		{
			if (!File.Exists(padFilePath))
			{
				throw new FileNotFoundException("Database file not found: " + padFilePath, padFilePath);
			}
			XDocument database = XDocument.Load(padFilePath);
			if (!database.Root.Elements("user").Any(u => (string)u.Attribute("name") == userName && (string)u.Attribute("password") == password))
			{
				throw new UnauthorizedAccessException("Invalid user name or password for " + padFilePath);
			}
			Database = database;
			DatabaseFile = Path.GetFullPath(padFilePath);
		}

		/// <summary>
		/// Ends the session.
		/// </summary>
		public void LogOff()
		{
			Database = null;
			DatabaseFile = null;
		}

		/// <summary>Activities of the database.</summary>
		public ActivityManager Activities { get; private set; }
		/// <summary>Companies of the database.</summary>
		public CompanyManager Companies { get; private set; }
		/// <summary>Contacts of the database.</summary>
		public ContactManager Contacts { get; private set; }
		/// <summary>Groups of the database.</summary>
		public GroupManager Groups { get; private set; }
		/// <summary>Histories and history types of the database.</summary>
		public HistoryManager Histories { get; private set; }
		/// <summary>Notes of the database.</summary>
		public NoteManager Notes { get; private set; }
		/// <summary>Opportunities of the database.</summary>
		public OpportunityManager Opportunities { get; private set; }
		/// <summary>Field definitions of the database.</summary>
		public FieldManager Fields { get; private set; }
		/// <summary>Custom sub-entities of the database.</summary>
		public CustomEntityManager CustomEntities { get; private set; }
		/// <summary>Facts about the database file.</summary>
		public ActDatabase ActDatabase { get; private set; }
		/// <summary>Attachments for histories.</summary>
		public SupplementalFileManager SupplementalFileManager { get; private set; }

		/// <summary>
		/// Returns the descriptor of any table's field, named TABLE.COLUMN.
		/// </summary>
		public MutableEntityFieldDescriptor GetFieldDescriptor(string name, bool flag)
		{
			return new MutableEntityFieldDescriptor(FieldDefinition(null, name));
		}

		internal IEnumerable<XElement> Records(string name)
		{
			return Database.Root.Elements(name);
		}

		/// <summary>
		/// The field definitions of one table, or of all tables where table is null.
		/// </summary>
		internal IEnumerable<XElement> FieldDefinitions(string table)
		{
			return Records("field").Where(f => table == null || (string)f.Attribute("table") == table);
		}

		/// <summary>
		/// The definition of a field named TABLE.COLUMN, or by its column alone, ignoring case.
		/// </summary>
		internal XElement FieldDefinition(string table, string name)
		{
			foreach (XElement field in FieldDefinitions(table))
			{
				string column = (string)field.Attribute("column");
				if (string.Equals(name, column, StringComparison.OrdinalIgnoreCase) ||
					string.Equals(name, (string)field.Attribute("table") + "." + column, StringComparison.OrdinalIgnoreCase))
				{
					return field;
				}
			}
			throw new ArgumentException("Unknown field: " + name);
		}

		/// <summary>
		/// Adds a new record to the database and writes the database file back.
		/// </summary>
		internal void Save(XElement record)
		{
			if (record.Parent == null)
			{
				Database.Root.Add(record);
			}
			Database.Save(DatabaseFile);
		}
	}

	/// <summary>
	/// The record types that have field definitions.
	/// </summary>
	public enum RecordType
	{
		Activity,
		Company,
		Contact,
		Group
	}

	/// <summary>
	/// What a field attribute describes.
	/// </summary>
	public enum FieldProperty
	{
		PickList,
		PicklistMultiple = PickList
	}

	/// <summary>
	/// Which instances of a recurring activity a list holds. The stand-in keeps no recurring
	/// series, so every value gives the same list.
	/// </summary>
	public enum FirstInstanceRestriction
	{
		AllInstances,
		All = AllInstances,
		None,
		FirstInstance,
		FirstInSeries = FirstInstance
	}

	/// <summary>
	/// A user or team that may see a contact.
	/// </summary>
	public class Accessor
	{
		internal Accessor(XElement accessor)
		{
			AccessorType = (string)accessor.Attribute("type");
			Name = (string)accessor.Attribute("name");
		}

		/// <summary>The kind of accessor, as the file states it.</summary>
		public string AccessorType { get; private set; }
		/// <summary>The accessor's name.</summary>
		public string Name { get; private set; }
	}

	/// <summary>
	/// Compares a field's value with a given value.
	/// </summary>
	public class ComparisonFilterCriteria
	{
		/// <summary>
		/// How the field's value is compared.
		/// </summary>
		public enum Operation
		{
			Equals,
			NotEquals,
			Contains
		}

		private readonly DBFieldDescriptor field;
		private readonly Operation operation;
		private readonly object value;

		/// <summary>
		/// Compares the field's value with value by the operation.
		/// </summary>
		protected ComparisonFilterCriteria(DBFieldDescriptor field, Operation operation, object value)
		{
			this.field = field;
			this.operation = operation;
			this.value = value;
		}

		/// <summary>
		/// Compares the record's value by its invariant text, a yes/no value as 1 or 0, and no
		/// value as empty text.
		/// </summary>
		internal bool Matches(object record)
		{
			object recordValue = field.GetValue(record);
			if (recordValue is bool)
			{
				recordValue = (bool)recordValue ? 1 : 0;
			}
			string text = Convert.ToString(recordValue, CultureInfo.InvariantCulture);
			string wanted = Convert.ToString(value, CultureInfo.InvariantCulture);
			switch (operation)
			{
				case Operation.Equals:
					return text == wanted;
				case Operation.NotEquals:
					return text != wanted;
				default:
					return text.Contains(wanted);
			}
		}
	}
}
