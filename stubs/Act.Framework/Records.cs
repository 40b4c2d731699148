// Stand-in for the CRM's data-access assemblies, written from the callers in 001_ObriNia and
// 002_ObriNia: companies, contacts and groups of the database file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Act.Framework.ComponentModel;
using Act.Framework.Contacts;
using Act.Framework.MutableEntities;
using Act.Shared.Collections;

namespace Act.Framework.Companies
{
	/// <summary>
	/// A company record.
	/// </summary>
	public class Company : MutableEntity
	{
		internal Company(ActFramework framework, XElement element) : base(framework, element)
		{
		}

		/// <summary>The company's ID.</summary>
		public Guid ID
		{
			get { return Id; }
		}

		/// <summary>
		/// The contacts linked to the company, in the order of the sort criteria.
		/// </summary>
		public ContactList GetContacts(SortCriteria[] sort)
		{
			return new ContactList(SortCriteria.Sort(Framework.Contacts.GetContacts(null).Where(c => c.Links("companies").Contains(Id)), sort));
		}
	}

	/// <summary>
	/// A list of companies.
	/// </summary>
	public class CompanyList : List<Company>
	{
		internal CompanyList(IEnumerable<Company> companies) : base(companies)
		{
		}
	}

	/// <summary>
	/// A field of TBL_COMPANY.
	/// </summary>
	public class CompanyFieldDescriptor : DBFieldDescriptor
	{
		internal CompanyFieldDescriptor(XElement field) : base(field)
		{
		}
	}

	/// <summary>
	/// Gives the companies of the database and their fields.
	/// </summary>
	public class CompanyManager
	{
		private const string table = "TBL_COMPANY";
		private readonly ActFramework framework;

		internal CompanyManager(ActFramework framework)
		{
			this.framework = framework;
		}

		/// <summary>
		/// Every company, in the order of the sort criteria, else in file order.
		/// </summary>
		public CompanyList GetCompanies(SortCriteria[] sort)
		{
			return new CompanyList(SortCriteria.Sort(framework.Records("company").Select(e => new Company(framework, e)), sort));
		}

		/// <summary>
		/// The fields of TBL_COMPANY.
		/// </summary>
		public CompanyFieldDescriptor[] GetCompanyFieldDescriptors()
		{
			return framework.FieldDefinitions(table).Select(f => new CompanyFieldDescriptor(f)).ToArray();
		}

		/// <summary>
		/// The field of TBL_COMPANY named TABLE.COLUMN or by its column; throws for an unknown name.
		/// </summary>
		public CompanyFieldDescriptor GetCompanyFieldDescriptor(string name, bool flag)
		{
			return new CompanyFieldDescriptor(framework.FieldDefinition(table, name));
		}

		/// <summary>
		/// The companies found among the IDs, in the order of the sort criteria.
		/// </summary>
		public CompanyList GetCompaniesByID(SortCriteria[] sort, Guid[] ids)
		{
			return new CompanyList(SortCriteria.Sort(GetCompanies(null).Where(c => ids.Contains(c.ID)), sort));
		}
	}
}

namespace Act.Framework.Contacts
{
	/// <summary>
	/// A contact record, linked to its companies.
	/// </summary>
	public class Contact : MutableEntity
	{
		internal Contact(ActFramework framework, XElement element) : base(framework, element)
		{
		}

		/// <summary>The contact's ID.</summary>
		public Guid ID
		{
			get { return Id; }
		}
	}

	/// <summary>
	/// A list of contacts.
	/// </summary>
	public class ContactList : List<Contact>
	{
		internal ContactList(IEnumerable<Contact> contacts) : base(contacts)
		{
		}
	}

	/// <summary>
	/// A field of TBL_CONTACT.
	/// </summary>
	public class ContactFieldDescriptor : DBFieldDescriptor
	{
		internal ContactFieldDescriptor(XElement field) : base(field)
		{
		}
	}

	/// <summary>
	/// Gives the contacts of the database, their fields and their accessors.
	/// </summary>
	public class ContactManager
	{
		private const string table = "TBL_CONTACT";
		private readonly ActFramework framework;

		internal ContactManager(ActFramework framework)
		{
			this.framework = framework;
		}

		/// <summary>
		/// Every contact, in the order of the sort criteria, else in file order.
		/// </summary>
		public ContactList GetContacts(SortCriteria[] sort)
		{
			return new ContactList(SortCriteria.Sort(framework.Records("contact").Select(e => new Contact(framework, e)), sort));
		}

		/// <summary>
		/// The fields of TBL_CONTACT.
		/// </summary>
		public ContactFieldDescriptor[] GetContactFieldDescriptors()
		{
			return framework.FieldDefinitions(table).Select(f => new ContactFieldDescriptor(f)).ToArray();
		}

		/// <summary>
		/// The field of TBL_CONTACT named TABLE.COLUMN or by its column; throws for an unknown name.
		/// </summary>
		public ContactFieldDescriptor GetContactFieldDescriptor(string name, bool flag)
		{
			return new ContactFieldDescriptor(framework.FieldDefinition(table, name));
		}

		/// <summary>
		/// The contacts found among the IDs, in the order of the sort criteria.
		/// </summary>
		public ContactList GetContactsByID(SortCriteria[] sort, Guid[] ids)
		{
			return new ContactList(SortCriteria.Sort(GetContacts(null).Where(c => ids.Contains(c.ID)), sort));
		}

		/// <summary>
		/// The accessors listed for the contacts with those IDs.
		/// </summary>
		public Accessor[] GetAccessors(Guid[] ids)
		{
			return GetContactsByID(null, ids).SelectMany(c => c.Element.Elements("accessor")).Select(a => new Accessor(a)).ToArray();
		}
	}
}

namespace Act.Framework.Groups
{
	/// <summary>
	/// A group record: its name, description, parent and static members.
	/// </summary>
	public class Group : MutableEntity
	{
		internal Group(ActFramework framework, XElement element) : base(framework, element)
		{
		}

		/// <summary>The group's ID.</summary>
		public Guid ID
		{
			get { return Id; }
		}

		/// <summary>The group's name.</summary>
		public string Name
		{
			get { return (string)Element.Attribute("NAME"); }
			set { Element.SetAttributeValue("NAME", value); }
		}

		/// <summary>
		/// The group's name.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// The group's static members, in the order of the sort criteria.
		/// </summary>
		public ContactList GetContacts(SortCriteria[] sort)
		{
			return Framework.Contacts.GetContactsByID(sort, Links("contacts").ToArray());
		}

		/// <summary>
		/// Makes the group a subgroup of parent.
		/// </summary>
		public void SetParent(Group parent)
		{
			Element.SetAttributeValue("parent", parent.ID);
		}

		/// <summary>
		/// Removes every static member.
		/// </summary>
		public void ClearStaticContacts()
		{
			Element.SetAttributeValue("contacts", null);
		}

		/// <summary>
		/// Adds the contacts to the static members that the group has.
		/// </summary>
		public void AppendStaticContacts(ContactList contacts)
		{
			SetLinks("contacts", Links("contacts").Union(contacts.Select(c => c.ID)));
		}
	}

	/// <summary>
	/// A list of groups.
	/// </summary>
	public class GroupList : List<Group>
	{
		internal GroupList(IEnumerable<Group> groups) : base(groups)
		{
		}
	}

	/// <summary>
	/// A field of TBL_GROUP.
	/// </summary>
	public class GroupFieldDescriptor : DBFieldDescriptor
	{
		internal GroupFieldDescriptor(XElement field) : base(field)
		{
		}
	}

	/// <summary>
	/// Gives the groups of the database and their fields, and creates groups.
	/// </summary>
	public class GroupManager
	{
		private const string table = "TBL_GROUP";
		private readonly ActFramework framework;

		internal GroupManager(ActFramework framework)
		{
			this.framework = framework;
		}

		/// <summary>
		/// Every group, in the order of the sort criteria, else in file order.
		/// </summary>
		public GroupList GetGroups(SortCriteria[] sort)
		{
			return new GroupList(SortCriteria.Sort(framework.Records("group").Select(e => new Group(framework, e)), sort));
		}

		/// <summary>
		/// The fields of TBL_GROUP.
		/// </summary>
		public GroupFieldDescriptor[] GetGroupFieldDescriptors()
		{
			return framework.FieldDefinitions(table).Select(f => new GroupFieldDescriptor(f)).ToArray();
		}

		/// <summary>
		/// The field of TBL_GROUP named TABLE.COLUMN or by its column; throws for an unknown name.
		/// </summary>
		public GroupFieldDescriptor GetGroupFieldDescriptor(string name, bool flag)
		{
			return new GroupFieldDescriptor(framework.FieldDefinition(table, name));
		}

		/// <summary>
		/// The groups found among the IDs, in the order of the sort criteria.
		/// </summary>
		public GroupList GetGroupsByID(SortCriteria[] sort, Guid[] ids)
		{
			return new GroupList(SortCriteria.Sort(GetGroups(null).Where(g => ids.Contains(g.ID)), sort));
		}

		/// <summary>
		/// The groups whose static members include the contact, in the order of the sort criteria.
		/// </summary>
		public GroupList GetGroupsByStaticContact(Contact contact, SortCriteria[] sort)
		{
			return new GroupList(SortCriteria.Sort(GetGroups(null).Where(g => g.Links("contacts").Contains(contact.ID)), sort));
		}

		/// <summary>
		/// A new group, saved only by its Update().
		/// </summary>
		public Group CreateGroup()
		{
			return new Group(framework, new XElement("group", new XAttribute("id", Guid.NewGuid())));
		}
	}
}
