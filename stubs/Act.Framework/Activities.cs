// Stand-in for the CRM's data-access assemblies, written from the callers in 001_ObriNia and
// 002_ObriNia: activities of the database file, with their sort order and filters. The stand-in
// keeps no recurring series, so the instance restriction and the trailing flag change nothing.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Act.Framework.Companies;
using Act.Framework.ComponentModel;
using Act.Framework.Contacts;
using Act.Framework.Database;
using Act.Framework.Groups;
using Act.Framework.MutableEntities;
using Act.Shared.Collections;

namespace Act.Framework.Activities
{
	/// <summary>
	/// An activity record, linked to contacts, companies and groups.
	/// </summary>
	public class Activity : MutableEntity
	{
		internal Activity(ActFramework framework, XElement element) : base(framework, element)
		{
		}

		/// <summary>The activity's ID.</summary>
		public Guid ActivityId
		{
			get { return Id; }
		}
	}

	/// <summary>
	/// A list of activities.
	/// </summary>
	public class ActivityList : List<Activity>
	{
		internal ActivityList(IEnumerable<Activity> activities) : base(activities)
		{
		}
	}

	/// <summary>
	/// The activity columns that have a descriptor of their own.
	/// </summary>
	public enum ActivityField
	{
		StartTime,
		Cleared,
		IsCleared = Cleared,
		SortBy,
		HistoryType
	}

	/// <summary>
	/// A field of TBL_ACTIVITY.
	/// </summary>
	public class ActivityFieldDescriptor : DBFieldDescriptor
	{
		internal ActivityFieldDescriptor(XElement field) : base(field)
		{
		}

		/// <summary>
		/// The descriptor of the activity column for the field.
		/// </summary>
		public ActivityFieldDescriptor(ActivityField field) : base(Definition(field))
		{
		}

		private static XElement Definition(ActivityField field)
		{
			string[] columns = { "STARTTIME", "ISCLEARED", "SORTBY", "HISTORYTYPE" };
			FieldDataType[] types = { FieldDataType.DateTime, FieldDataType.YesNo, FieldDataType.Character, FieldDataType.Character };
			return new XElement("field", new XAttribute("table", "TBL_ACTIVITY"), new XAttribute("column", columns[(int)field]),
				new XAttribute("type", types[(int)field]));
		}
	}

	/// <summary>
	/// The sort order of an activity list.
	/// </summary>
	public interface IActivitySortCriteria
	{
	}

	/// <summary>
	/// Orders activities by a field's value.
	/// </summary>
	public class ActivitySortCriteria : SortCriteria, IActivitySortCriteria
	{
		/// <summary>
		/// Orders by the field's value in the direction given.
		/// </summary>
		public ActivitySortCriteria(ActivityFieldDescriptor field, ListSortDirection direction) : base(field, direction)
		{
		}
	}

	/// <summary>
	/// A filter that an activity must pass to be listed.
	/// </summary>
	public interface IActivityFilterCriteria
	{
	}

	/// <summary>
	/// Keeps the activities whose field compares with a value by the operation.
	/// </summary>
	public class ActivityComparisonFilterCriteria : ComparisonFilterCriteria, IActivityFilterCriteria
	{
		/// <summary>
		/// Compares the field's value with value by the operation.
		/// </summary>
		public ActivityComparisonFilterCriteria(ActivityFieldDescriptor field, Operation operation, object value)
			: base(field, operation, value)
		{
		}
	}

	/// <summary>
	/// Keeps the activities whose date field lies between two dates.
	/// </summary>
	public class ActivityDateFilterCriteria : IActivityFilterCriteria
	{
		private readonly ActivityFieldDescriptor field;
		private readonly DateTime start;
		private readonly DateTime end;

		/// <summary>
		/// Keeps the activities whose field lies from start to end, both included.
		/// </summary>
		public ActivityDateFilterCriteria(ActivityFieldDescriptor field, DateTime start, DateTime end)
		{
			this.field = field;
			this.start = start;
			this.end = end;
		}

		internal bool Matches(Activity activity)
		{
			DateTime? value = (DateTime?)field.GetValue(activity);
			return value >= start && value <= end;
		}
	}

	/// <summary>
	/// Gives the activities of the database and their fields.
	/// </summary>
	public class ActivityManager
	{
		private const string table = "TBL_ACTIVITY";
		private readonly ActFramework framework;

		internal ActivityManager(ActFramework framework)
		{
			this.framework = framework;
		}

		/// <summary>
		/// The fields of TBL_ACTIVITY.
		/// </summary>
		public ActivityFieldDescriptor[] GetFieldDescriptors()
		{
			return framework.FieldDefinitions(table).Select(f => new ActivityFieldDescriptor(f)).ToArray();
		}

		/// <summary>
		/// The field of TBL_ACTIVITY named TABLE.COLUMN or by its column; throws for an unknown name.
		/// </summary>
		public ActivityFieldDescriptor GetFieldDescriptor(string name)
		{
			return new ActivityFieldDescriptor(framework.FieldDefinition(table, name));
		}

		/// <summary>
		/// The company's activities that start from start to end and pass every filter, sorted.
		/// </summary>
		public ActivityList GetActivitiesForCompany(IActivitySortCriteria sort, IActivityFilterCriteria[] filters, Company company,
			DateTime start, DateTime end, FirstInstanceRestriction restriction, bool flag)
		{
			return Select("companies", company.ID, sort, filters, start, end);
		}

		/// <summary>
		/// The group's activities that start from start to end and pass every filter, sorted.
		/// </summary>
		public ActivityList GetActivitiesForGroups(IActivitySortCriteria sort, IActivityFilterCriteria[] filters, Group group,
			DateTime start, DateTime end, FirstInstanceRestriction restriction, bool flag)
		{
			return Select("groups", group.ID, sort, filters, start, end);
		}

		/// <summary>
		/// Every activity that starts from start to end and passes every filter, sorted.
		/// </summary>
		public ActivityList GetActivityList(IActivitySortCriteria sort, IActivityFilterCriteria[] filters, DateTime start, DateTime end)
		{
			return Select(null, Guid.Empty, sort, filters, start, end);
		}

		/// <summary>
		/// Every activity that starts from start to end and passes every filter, sorted.
		/// </summary>
		public ActivityList GetTaskListItems(IActivitySortCriteria sort, IActivityFilterCriteria[] filters, DateTime start, DateTime end,
			FirstInstanceRestriction restriction, bool flag)
		{
			return Select(null, Guid.Empty, sort, filters, start, end);
		}

		/// <summary>
		/// The contact's activities, in file order.
		/// </summary>
		public ActivityList GetActivitiesForContact(Contact contact, FirstInstanceRestriction restriction)
		{
			return Select("contacts", contact.ID, null, null, null, null);
		}

		/// <summary>
		/// The contact's activities that pass every filter, sorted.
		/// </summary>
		public ActivityList GetActivitiesForContact(IActivitySortCriteria sort, IActivityFilterCriteria[] filters, Contact contact,
			FirstInstanceRestriction restriction)
		{
			return Select("contacts", contact.ID, sort, filters, null, null);
		}

		/// <summary>
		/// The contact's activities that start from start to end and pass every filter, sorted.
		/// </summary>
		public ActivityList GetActivitiesForContact(IActivitySortCriteria sort, IActivityFilterCriteria[] filters, Contact contact,
			DateTime start, DateTime end, FirstInstanceRestriction restriction)
		{
			return Select("contacts", contact.ID, sort, filters, start, end);
		}

		/// <summary>
		/// The activities whose link attribute holds id (all where link is null), whose start time
		/// lies from start to end where those are given, and that pass every filter, sorted.
		/// </summary>
		private ActivityList Select(string link, Guid id, IActivitySortCriteria sort, IActivityFilterCriteria[] filters,
			DateTime? start, DateTime? end)
		{
			ActivityDateFilterCriteria range = start == null ? null
				: new ActivityDateFilterCriteria(new ActivityFieldDescriptor(ActivityField.StartTime), start.Value, end.Value);
			IEnumerable<Activity> activities = framework.Records("activity").Select(e => new Activity(framework, e))
				.Where(a => link == null || a.Links(link).Contains(id))
				.Where(a => range == null || range.Matches(a))
				.Where(a => (filters ?? new IActivityFilterCriteria[0]).All(f => Passes(f, a)));
			return new ActivityList(SortCriteria.Sort(activities, sort == null ? null : new[] { (SortCriteria)sort }));
		}

		private static bool Passes(IActivityFilterCriteria filter, Activity activity)
		{
			ActivityDateFilterCriteria dateFilter = filter as ActivityDateFilterCriteria;
			if (dateFilter != null)
			{
				return dateFilter.Matches(activity);
			}
			return ((ComparisonFilterCriteria)filter).Matches(activity);
		}
	}
}
