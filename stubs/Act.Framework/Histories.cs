// Stand-in for the CRM's data-access assemblies, written from the callers in 001_ObriNia and
// 002_ObriNia: histories with their attachments, history types, and the fields of notes and
// opportunities.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Act.Framework.Companies;
using Act.Framework.ComponentModel;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.MutableEntities;
using Act.Framework.SupplementalFiles;

namespace Act.Framework.Histories
{
	/// <summary>
	/// The history types that the system itself uses.
	/// </summary>
	public enum SystemHistoryType
	{
		Document
	}

	/// <summary>
	/// A type of history, with the activity type it belongs to.
	/// </summary>
	public class HistoryType
	{
		internal HistoryType(XElement historyType)
		{
			HistoryTypeId = (int)historyType.Attribute("id");
			ActivityTypeID = (int)historyType.Attribute("activitytypeid");
			ActivityTypeName = (string)historyType.Attribute("activitytype");
			Name = (string)historyType.Attribute("name");
		}

		/// <summary>
		/// The history type of a system type: its ID is the type's value.
		/// </summary>
		public HistoryType(SystemHistoryType systemType)
		{
			HistoryTypeId = (int)systemType;
			Name = systemType.ToString();
		}

		/// <summary>The ID of the activity type.</summary>
		public int ActivityTypeID { get; private set; }
		/// <summary>The history type's ID.</summary>
		public int HistoryTypeId { get; private set; }
		/// <summary>The name of the activity type.</summary>
		public string ActivityTypeName { get; private set; }
		/// <summary>The history type's name.</summary>
		public string Name { get; private set; }
	}

	/// <summary>
	/// A history record.
	/// </summary>
	public class History : MutableEntity
	{
		internal History(ActFramework framework, XElement element) : base(framework, element)
		{
		}
	}

	/// <summary>
	/// Gives the history types and fields of the database, and creates histories.
	/// </summary>
	public class HistoryManager
	{
		private readonly ActFramework framework;

		internal HistoryManager(ActFramework framework)
		{
			this.framework = framework;
		}

		/// <summary>
		/// The fields of TBL_HISTORY.
		/// </summary>
		public DBFieldDescriptor[] GetFieldDescriptors()
		{
			return framework.FieldDefinitions("TBL_HISTORY").Select(f => new DBFieldDescriptor(f)).ToArray();
		}

		/// <summary>
		/// The history types that the file lists.
		/// </summary>
		public HistoryType[] GetHistoryTypes()
		{
			return framework.Records("historytype").Select(e => new HistoryType(e)).ToArray();
		}

		/// <summary>
		/// A new history linked to the contacts, groups and companies of the lists that are not
		/// null, saved only by its Update().
		/// </summary>
		public History CreateHistory(ContactList contacts, GroupList groups, CompanyList companies, Guid id, HistoryType type, bool flag,
			DateTime start, DateTime end, string regarding, string details, Attachment attachment)
		{
			History history = new History(framework, new XElement("history", new XAttribute("id", Guid.NewGuid()),
				new XAttribute("historytype", type.HistoryTypeId), new XAttribute("STARTTIME", start.ToString("s")),
				new XAttribute("ENDTIME", end.ToString("s")), new XAttribute("REGARDING", regarding), new XAttribute("DETAILS", details)));
			if (contacts != null)
			{
				history.SetLinks("contacts", contacts.Select(c => c.ID));
			}
			if (groups != null)
			{
				history.SetLinks("groups", groups.Select(g => g.ID));
			}
			if (companies != null)
			{
				history.SetLinks("companies", companies.Select(c => c.ID));
			}
			if (attachment != null)
			{
				history.Element.Add(new XElement("attachment", new XAttribute("file", attachment.FileName), new XAttribute("name", attachment.DisplayName)));
			}
			return history;
		}
	}
}

namespace Act.Framework.SupplementalFiles
{
	/// <summary>
	/// How an attachment is kept.
	/// </summary>
	public enum AttachmentMate
	{
		AddContactHistory,
		Recommended
	}

	/// <summary>
	/// A file attached to a history.
	/// </summary>
	public class Attachment
	{
		internal Attachment(string fileName, string displayName)
		{
			FileName = fileName;
			DisplayName = displayName;
		}

		internal string FileName { get; private set; }
		internal string DisplayName { get; private set; }
	}

	/// <summary>
	/// Creates attachments.
	/// </summary>
	public class SupplementalFileManager
	{
		/// <summary>
		/// An attachment naming the file; throws where the file does not exist.
		/// </summary>
		public Attachment CreateAttachment(AttachmentMate mate, string file, string displayName, bool flag)
		{
			if (!File.Exists(file))
			{
				throw new FileNotFoundException("Attachment file not found: " + file, file);
			}
			return new Attachment(Path.GetFullPath(file), displayName);
		}
	}
}

namespace Act.Framework.Notes
{
	/// <summary>
	/// Gives the fields of notes.
	/// </summary>
	public class NoteManager
	{
		private readonly ActFramework framework;

		internal NoteManager(ActFramework framework)
		{
			this.framework = framework;
		}

		/// <summary>
		/// The fields of TBL_NOTE.
		/// </summary>
		public DBFieldDescriptor[] GetFieldDescriptors()
		{
			return framework.FieldDefinitions("TBL_NOTE").Select(f => new DBFieldDescriptor(f)).ToArray();
		}
	}
}

namespace Act.Framework.Opportunities
{
	/// <summary>
	/// Gives the fields of opportunities.
	/// </summary>
	public class OpportunityManager
	{
		private readonly ActFramework framework;

		internal OpportunityManager(ActFramework framework)
		{
			this.framework = framework;
		}

		/// <summary>
		/// The fields of TBL_OPPORTUNITY.
		/// </summary>
		public DBFieldDescriptor[] GetFieldDescriptors()
		{
			return framework.FieldDefinitions("TBL_OPPORTUNITY").Select(f => new DBFieldDescriptor(f)).ToArray();
		}
	}
}
