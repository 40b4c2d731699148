/*
 * Runs one set of behavioural tests against each listed assembly's component. The component class
 * is found by its ProgId and driven through dynamic calls, on a database file copied into a fresh
 * temporary folder for each test. Expected output is rebuilt with small string helpers that
 * reproduce the component's exact layout: CRLF line ends, tab indentation, braced IDs and already
 * escaped text. Tests that write data log off and on again, or load the database file as XML, to
 * check what was stored.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Xunit;

namespace ObriNia.Tests
{
	/// <summary>
	/// Calls each part's component as the reporting program does: the class is found by its
	/// ProgId in the part's assembly and called late-bound, on a copy of data/test.pad.
	/// </summary>
	public class Act2005COMTests : IDisposable
	{
		/// <summary>
		/// Each theory runs once per name here, so every name must be an assembly that
		/// Assembly.Load can resolve from the test output folder.
		/// </summary>
		public static TheoryData<string> Parts = new TheoryData<string> { "001_ObriNia", "002_ObriNia" };

		/// <summary>
		/// The A constants appear as contact IDs, B as group IDs, C as company IDs and D as
		/// activity IDs in the expected output; they are written in upper case, so stored
		/// attributes are upper-cased before comparing.
		/// </summary>
		private const string A1 = "00000000-0000-0000-0000-0000000000A1";
		private const string A2 = "00000000-0000-0000-0000-0000000000A2";
		private const string A3 = "00000000-0000-0000-0000-0000000000A3";
		private const string B1 = "00000000-0000-0000-0000-0000000000B1";
		private const string B2 = "00000000-0000-0000-0000-0000000000B2";
		private const string C1 = "00000000-0000-0000-0000-0000000000C1";
		private const string C2 = "00000000-0000-0000-0000-0000000000C2";
		private const string D1 = "00000000-0000-0000-0000-0000000000D1";
		private const string D2 = "00000000-0000-0000-0000-0000000000D2";
		private const string D3 = "00000000-0000-0000-0000-0000000000D3";
		/// <summary>
		/// Every data method returns this text before a successful LogOn; methods returning int
		/// return -1 instead.
		/// </summary>
		private const string NotConnected = "Error: Not connected to Act! database.";
		/// <summary>
		/// Prefix of the three field-info replies only; the list methods return bare elements with
		/// no declaration and no root element.
		/// </summary>
		private const string Header = "<?xml version = \"1.0\" encoding=\"Windows-1252\" standalone=\"yes\"?>\r\n<VFPData>\r\n";
		/// <summary>
		/// Start and End bracket every activity in the test data, so ranges built from them filter
		/// out nothing by date.
		/// </summary>
		private static readonly DateTime Start = new DateTime(2026, 1, 1);
		private static readonly DateTime End = new DateTime(2026, 12, 31);

		/// <summary>
		/// xUnit builds a new class instance for each test case, so every test gets its own folder,
		/// which Dispose removes.
		/// </summary>
		private readonly string folder = Directory.CreateTempSubdirectory("obrinia").FullName;
		/// <summary>
		/// Set by Create and null until then, so tests read it only after calling Create.
		/// </summary>
		private string database;

		public void Dispose()
		{
			// Recursive delete removes the database copy and any documents a test wrote beside it.
			Directory.Delete(folder, true);
		}

		private dynamic Create(string part)
		{
			database = Path.Combine(folder, "test.pad");
			// Overwrite is allowed so Create can run more than once in a test; writes reach only
			// this copy, never the file in the output folder.
			File.Copy(Path.Combine(AppContext.BaseDirectory, "data", "test.pad"), database, true);
			// A type without the attribute yields null through ?. and never matches; if no type
			// matches, First throws and the test fails.
			Type type = Assembly.Load(part).GetTypes().First(t => t.GetCustomAttribute<ProgIdAttribute>()?.Value == "TelronexQuery.Act2005COM");
			return Activator.CreateInstance(type);
		}

		private dynamic LoggedOn(string part)
		{
			dynamic component = Create(part);
			// Asserting here makes every test built on LoggedOn fail at logon rather than later
			// with a misleading NotConnected reply.
			Assert.Equal("Success", (string)component.LogOn(database, "tester", "pw"));
			return component;
		}

		private static string Tag(string name, string value)
		{
			// Nothing is escaped, so callers pass text already escaped as the component writes it,
			// such as "&amp;".
			return "<" + name + ">" + value + "</" + name + ">";
		}

		private static string Element(string name, params string[] children)
		{
			// Element("a", "<x/>") gives "\t<a>\r\n\t\t<x/>\r\n\t</a>\r\n": each child on its own
			// line, indented by two tabs.
			return "\t<" + name + ">\r\n" + string.Concat(children.Select(c => "\t\t" + c + "\r\n")) + "\t</" + name + ">\r\n";
		}

		/// <summary>Lines of "{first},{second}", from IDs taken two at a time.</summary>
		private static string Pairs(params string[] ids)
		{
			// Pairs(A1, D3, A2) gives only "{A1},{D3}\r\n"; integer division drops an unpaired
			// last ID.
			return string.Concat(Enumerable.Range(0, ids.Length / 2).Select(i => "{" + ids[2 * i] + "},{" + ids[2 * i + 1] + "}\r\n"));
		}

		private static string Field(params string[] tags)
		{
			// Unlike Element, no indentation, and each tag line ends with CRLF.
			return "<field>\r\n" + string.Concat(tags.Select(t => t + "\r\n")) + "</field>\r\n";
		}

		private static string Names(string table, string column)
		{
			// The three tags are joined by CRLF with none after the last; Field supplies the final
			// line end.
			return Tag("name", table + "." + column) + "\r\n" + Tag("tablename", table) + "\r\n" + Tag("columnname", column);
		}

		private static string PickList(string table, string column, string id, string type, string showDescription, string multiSelect)
		{
			// The id argument is only the last two characters of the picklist ID; type,
			// show-description and multi-select are compared as the literal text the component
			// writes.
			return Field(Names(table, column), Tag("picklistid", "00000000-0000-0000-0000-0000000000" + id), Tag("picklisttype", type),
				Tag("picklistshowdesc", showDescription), Tag("multiselect", multiSelect));
		}

		[Theory, MemberData(nameof(Parts))]
		public void LogOnChecksThePasswordAndLogOffDisconnects(string part)
		{
			dynamic component = Create(part);
			// The wrong-password reply ends with the database path that was passed in.
			Assert.Equal("Error: Invalid user name or password for " + database, (string)component.LogOn(database, "tester", "nope"));
			Assert.False((bool)component.LogOnBoolean(database, "tester", "nope"));
			Assert.StartsWith("Error: Database file not found", (string)component.LogOn(database + ".missing", "tester", "pw"));
			// Failed logons leave the component disconnected, so counting still answers -1.
			Assert.Equal(-1, (int)component.GetContactActivityCount());
			Assert.True((bool)component.LogOnBoolean(database, "tester", "pw"));
			// Four contact-activity links exist in the test data, as listed in the
			// contact-activity test.
			Assert.Equal(4, (int)component.GetContactActivityCount());
			Assert.True((bool)component.LogOff());
			// LogOff returns true and drops the connection, so counting answers -1 again.
			Assert.Equal(-1, (int)component.GetContactActivityCount());
		}

		[Theory, MemberData(nameof(Parts))]
		public void GetTableFieldInfo(string part)
		{
			// {0} takes the Names block and {1} the display name; there is no line end before
			// </field>, unlike the Field helper.
			string field = "<field>\r\n{0}\r\n<displayname>{1}</displayname>\r\n<acttype>Character</acttype>\r\n<attributecount>1</attributecount></field>\r\n";
			Assert.Equal(Header + string.Format(field, Names("TBL_COMPANY", "NAME"), "Company") + string.Format(field, Names("TBL_COMPANY", "REGION"), "Region") + "</VFPData>",
				(string)LoggedOn(part).GetTableFieldInfo("Company"));
		}

		[Theory, MemberData(nameof(Parts))]
		public void GetMultiSelectFieldList(string part)
		{
			// Only 002 lists the custom sub-entity field; the sub-entity test shows it comes from
			// the subentity element of the database.
			string custom = part == "002_ObriNia" ? Field(Names("TBL_ORDER", "STATUS")) : "";
			Assert.Equal(Header + Field(Names("TBL_COMPANY", "NAME")) + Field(Names("TBL_CONTACT", "TAGS")) + custom + "</VFPData>",
				(string)LoggedOn(part).GetMultiSelectFieldList());
		}

		[Theory, MemberData(nameof(Parts))]
		public void GetPicklistFieldInfo(string part)
		{
			// Arguments are table, column, ID suffix, type, show-description and multi-select.
			string custom = part == "002_ObriNia" ? PickList("TBL_ORDER", "STATUS", "f3", "Character", "False", "True") : "";
			Assert.Equal(Header + PickList("TBL_COMPANY", "REGION", "f2", "Number", "False", "False") +
				PickList("TBL_CONTACT", "TAGS", "f1", "Character", "True", "True") + custom + "</VFPData>",
				(string)LoggedOn(part).GetPicklistFieldInfo());
		}

		[Theory, MemberData(nameof(Parts))]
		public void GetCompanyActivityData(string part)
		{
			// activityid is written lower-case while other columns keep the requested case, time
			// parts are not zero-padded, and with the flag false the cleared D2 is left out.
			Assert.Equal(Element("activity", Tag("activityid", "{" + D1 + "}"), Tag("COMPANYID", "{" + C1 + "}"), Tag("STARTTIME", "2026-3-10T15:5:9"), Tag("REGARDING", "Demo Q&amp;A")) +
				Element("activity", Tag("activityid", "{" + D3 + "}"), Tag("COMPANYID", "{" + C2 + "}"), Tag("STARTTIME", "2026-2-10T12:30:0"), Tag("REGARDING", "Mail")),
				(string)LoggedOn(part).GetCompanyActivityData("ACTIVITYID,COMPANYID,STARTTIME,REGARDING", false));
		}

		[Theory, MemberData(nameof(Parts))]
		public void GetGroupActivityData(string part)
		{
			// With the flag true the cleared D2 is included, which is why one row shows ISCLEARED
			// True.
			Assert.Equal(Element("activity", Tag("GROUPID", "{" + B1 + "}"), Tag("activityid", "{" + D3 + "}"), Tag("ISCLEARED", "False")) +
				Element("activity", Tag("GROUPID", "{" + B1 + "}"), Tag("activityid", "{" + D1 + "}"), Tag("ISCLEARED", "False")) +
				Element("activity", Tag("GROUPID", "{" + B2 + "}"), Tag("activityid", "{" + D2 + "}"), Tag("ISCLEARED", "True")),
				(string)LoggedOn(part).GetGroupActivityData("GROUPID,ACTIVITYID,ISCLEARED", true));
		}

		[Theory, MemberData(nameof(Parts))]
		public void GetAllActivityData(string part)
		{
			// An empty field gives an empty element.
			Assert.Equal(Element("activity", Tag("activityid", "{" + D2 + "}"), Tag("REGARDING", ""), Tag("ENDTIME", "")) +
				Element("activity", Tag("activityid", "{" + D3 + "}"), Tag("REGARDING", "Mail"), Tag("ENDTIME", "")) +
				Element("activity", Tag("activityid", "{" + D1 + "}"), Tag("REGARDING", "Demo Q&amp;A"), Tag("ENDTIME", "2026-3-10T16:0:0")),
				(string)LoggedOn(part).GetAllActivityData("ACTIVITYID,REGARDING,ENDTIME", Start, End));
		}

		[Theory, MemberData(nameof(Parts))]
		public void GetActivityTaskList(string part)
		{
			// With the flag false the cleared D2 is absent; rows come back in the component's own
			// order.
			Assert.Equal(Element("activity", Tag("activityid", "{" + D3 + "}"), Tag("SORTBY", "x")) +
				Element("activity", Tag("activityid", "{" + D1 + "}"), Tag("SORTBY", "x0")),
				(string)LoggedOn(part).GetActivityTaskList("ACTIVITYID,SORTBY", false, Start, End));
		}

		[Theory, MemberData(nameof(Parts))]
		public void GetContactGroupList(string part)
		{
			// Group names are joined by semicolons with no trailing separator.
			Assert.Equal("Big Buyers;Buyers", (string)LoggedOn(part).GetContactGroupList(A3));
		}

		[Theory, MemberData(nameof(Parts))]
		public void GetContactActivityListAndItsDelimitedForm(string part)
		{
			dynamic component = LoggedOn(part);
			Assert.Equal(Element("contactactivity", Tag("CONTACTID", "{" + A1 + "}"), Tag("activityid", "{" + D1 + "}")) +
				Element("contactactivity", Tag("CONTACTID", "{" + A1 + "}"), Tag("activityid", "{" + D3 + "}")) +
				Element("contactactivity", Tag("CONTACTID", "{" + A2 + "}"), Tag("activityid", "{" + D1 + "}")) +
				Element("contactactivity", Tag("CONTACTID", "{" + A3 + "}"), Tag("activityid", "{" + D2 + "}")),
				(string)component.GetContactActivityList());
			// With the second flag false, even a Start-to-Start range drops nothing; the first
			// flag false leaves out A3's cleared activity. The row order differs from the XML
			// form.
			Assert.Equal(Pairs(A1, D3, A1, D1, A2, D1), (string)component.GetContactActivityListDelimited(false, false, Start, Start));
		}

		[Theory, MemberData(nameof(Parts))]
		public void GetContactActivityListSingleDelimited(string part)
		{
			// Only A1's links are returned, in the same order as in the full delimited list.
			Assert.Equal(Pairs(A1, D3, A1, D1), (string)LoggedOn(part).GetContactActivityListSingleDelimited(A1));
		}

		[Theory, MemberData(nameof(Parts))]
		public void GetContactsWithActivities(string part)
		{
			// A3 is missing because its only activity is cleared; every ID is braced and followed
			// by CRLF.
			Assert.Equal("{" + A1 + "}\r\n{" + A2 + "}\r\n", (string)LoggedOn(part).GetContactsWithActivities(false));
		}

		[Theory, MemberData(nameof(Parts))]
		public void GetContactActivityCount(string part)
		{
			Assert.Equal(4, (int)LoggedOn(part).GetContactActivityCount());
		}

		[Theory, MemberData(nameof(Parts))]
		public void GetCompanyContactListAndItsDelimitedForm(string part)
		{
			dynamic component = LoggedOn(part);
			Assert.Equal(Element("companycontact", Tag("COMPANYID", "{" + C1 + "}"), Tag("CONTACTID", "{" + A2 + "}")) +
				Element("companycontact", Tag("COMPANYID", "{" + C1 + "}"), Tag("CONTACTID", "{" + A1 + "}")) +
				Element("companycontact", Tag("COMPANYID", "{" + C2 + "}"), Tag("CONTACTID", "{" + A3 + "}")) +
				Element("companycontact", Tag("COMPANYID", "{" + C2 + "}"), Tag("CONTACTID", "{" + A2 + "}")),
				(string)component.GetCompanyContactList());
			// The delimited form keeps the row order of the XML form.
			Assert.Equal(Pairs(C1, A2, C1, A1, C2, A3, C2, A2), (string)component.GetCompanyContactListDelimited());
		}

		[Theory, MemberData(nameof(Parts))]
		public void GetCompanyContactListSingleAndItsDelimitedForm(string part)
		{
			dynamic component = LoggedOn(part);
			Assert.Equal(Element("companycontact", Tag("COMPANYID", "{" + C2 + "}"), Tag("CONTACTID", "{" + A3 + "}")) +
				Element("companycontact", Tag("COMPANYID", "{" + C2 + "}"), Tag("CONTACTID", "{" + A2 + "}")),
				(string)component.GetCompanyContactListSingle(C2));
			Assert.Equal(Pairs(C2, A3, C2, A2), (string)component.GetCompanyContactListSingleDelimited(C2));
		}

		[Theory, MemberData(nameof(Parts))]
		public void GetGroupContactListAndItsDelimitedForm(string part)
		{
			dynamic component = LoggedOn(part);
			Assert.Equal(Element("groupcontact", Tag("GROUPID", "{" + B1 + "}"), Tag("CONTACTID", "{" + A3 + "}")) +
				Element("groupcontact", Tag("GROUPID", "{" + B1 + "}"), Tag("CONTACTID", "{" + A1 + "}")) +
				Element("groupcontact", Tag("GROUPID", "{" + B2 + "}"), Tag("CONTACTID", "{" + A3 + "}")),
				(string)component.GetGroupContactList());
			Assert.Equal(Pairs(B1, A3, B1, A1, B2, A3), (string)component.GetGroupContactListDelimited());
		}

		[Theory, MemberData(nameof(Parts))]
		public void GetGroupContactListSingleAndItsDelimitedForm(string part)
		{
			dynamic component = LoggedOn(part);
			Assert.Equal(Element("groupcontact", Tag("GROUPID", "{" + B1 + "}"), Tag("CONTACTID", "{" + A3 + "}")) +
				Element("groupcontact", Tag("GROUPID", "{" + B1 + "}"), Tag("CONTACTID", "{" + A1 + "}")),
				(string)component.GetGroupContactListSingle(B1));
			Assert.Equal(Pairs(B1, A3, B1, A1), (string)component.GetGroupContactListSingleDelimited(B1));
		}

		[Theory, MemberData(nameof(Parts))]
		public void GetContactAccessors(string part)
		{
			dynamic component = LoggedOn(part);
			Assert.Equal(Element("contactAccessor", Tag("CONTACTID", "{" + A1 + "}"), Tag("accessortype", "User"), Tag("accessorname", "Lee")),
				(string)component.GetContactAccessors(A1.ToLower()));
			Assert.Equal("", (string)component.GetContactAccessors(A2));
		}

		[Theory, MemberData(nameof(Parts))]
		public void GetActivityFieldValues(string part)
		{
			// 001 keeps the activities whose SORTBY contains "0"; 002 those whose HISTORYTYPE is not "0".
			string[] values = part == "001_ObriNia" ? new[] { "", "Demo Q&amp;A" } : new[] { "Mail", "Demo Q&amp;A" };
			// This reply wraps its rows in VFPData but carries no XML declaration, unlike Header.
			Assert.Equal("<VFPData>\r\n" + string.Concat(values.Select(v => Element("activityvalue", Tag("REGARDING", v)))) + "</VFPData>",
				(string)LoggedOn(part).GetActivityFieldValues("REGARDING"));
		}

		[Theory, MemberData(nameof(Parts))]
		public void GetHistoryRecordTypes(string part)
		{
			// The test data holds a single history record type.
			Assert.Equal(Element("historytype", Tag("activitytypeid", "2"), Tag("historytypeid", "7"), Tag("activitytype", "Meeting"), Tag("name", "Meeting Held")),
				(string)LoggedOn(part).GetHistoryRecordTypes());
		}

		[Theory, MemberData(nameof(Parts))]
		public void CreateGroupThenASubgroup(string part)
		{
			dynamic component = LoggedOn(part);
			// Arguments are name, description, whether a parent is given, and the parent's name.
			Assert.Equal("Success", (string)component.CreateGroup("Sellers", "They sell", false, ""));
			Assert.Equal("Success", (string)component.CreateGroup("Top Sellers", "The best", true, "Sellers"));
			component.LogOff();
			// Reconnecting shows the new groups were saved to the file, not only held in memory.
			component.LogOn(database, "tester", "pw");
			Assert.Equal("Error: Group Name already exists.", (string)component.CreateGroup("Top Sellers", "", false, ""));
			// The file is read directly: a subgroup stores its parent's id in a parent attribute,
			// and a top-level group has none.
			XElement[] groups = XDocument.Load(database).Root.Elements("group").ToArray();
			XElement sellers = groups.Single(g => (string)g.Attribute("NAME") == "Sellers");
			XElement topSellers = groups.Single(g => (string)g.Attribute("NAME") == "Top Sellers");
			Assert.Equal("They sell", (string)sellers.Attribute("DESCRIPTION"));
			Assert.Null(sellers.Attribute("parent"));
			Assert.Equal("The best", (string)topSellers.Attribute("DESCRIPTION"));
			Assert.Equal((string)sellers.Attribute("id"), (string)topSellers.Attribute("parent"));
			// The first group of a database that has none.
			component.LogOff();
			// Removing every group element checks lookup and creation in a database that holds no
			// groups.
			XDocument withoutGroups = XDocument.Load(database);
			withoutGroups.Root.Elements("group").Remove();
			withoutGroups.Save(database);
			component.LogOn(database, "tester", "pw");
			Assert.Equal("Error: Group does not exist.", (string)component.ClearGroupContacts("First"));
			Assert.Equal("Error: Group does not exist.", (string)component.AddContactsToGroup(A1, "First"));
			Assert.Equal("Success", (string)component.CreateGroup("First", "", false, ""));
			Assert.Equal("Success", (string)component.ClearGroupContacts("First"));
		}

		[Theory, MemberData(nameof(Parts))]
		public void ClearGroupContacts(string part)
		{
			dynamic component = LoggedOn(part);
			// Buyers holds A3 and A1, so clearing it leaves only Big Buyers' link to A3.
			Assert.Equal("Success", (string)component.ClearGroupContacts("Buyers"));
			Assert.Equal(Pairs(B2, A3), (string)component.GetGroupContactListDelimited());
		}

		[Theory, MemberData(nameof(Parts))]
		public void AddContactsToGroup(string part)
		{
			dynamic component = LoggedOn(part);
			// The reply adds the ID count after splitting on commas and echoes the received list;
			// A3 was already in Big Buyers and is not stored twice.
			Assert.Equal("Success\r\nNotes: Contact ID count after Split(','): 3\r\nReceived Contact ID List: " + A2 + "," + A3 + "," + A1,
				(string)component.AddContactsToGroup(A2 + "," + A3 + "," + A1, "Big Buyers"));
			component.LogOff();
			component.LogOn(database, "tester", "pw");
			Assert.Equal(Pairs(B2, A3, B2, A2, B2, A1), (string)component.GetGroupContactListSingleDelimited(B2));
		}

		[Theory, MemberData(nameof(Parts))]
		public void GetDatabaseInfo(string part)
		{
			dynamic component = LoggedOn(part);
			// The size is the file length divided by 1048576, formatted with double's default
			// ToString.
			Assert.Equal((new FileInfo(database).Length / 1048576.0).ToString() + " MB", (string)component.GetDatabaseInfo("DatabaseActualSize"));
			// Item names are matched regardless of case.
			Assert.Equal(database, (string)component.GetDatabaseInfo("databasepath"));
			Assert.Equal("XML stand-in", (string)component.GetDatabaseInfo("ENGINE"));
			Assert.Equal(Environment.MachineName, (string)component.GetDatabaseInfo("Machine"));
			Assert.Equal("2.5", (string)component.GetDatabaseInfo("SCHEMAVERSION"));
		}

		[Theory, MemberData(nameof(Parts))]
		public void AddDocumentToContactCompanyAndGroup(string part)
		{
			dynamic component = LoggedOn(part);
			string document = Path.Combine(folder, "offer.txt");
			File.WriteAllText(document, "offer");
			// Each call adds one history record, so the three records are read back in call order.
			Assert.Equal("Success", (string)component.AddDocumentToContact(document, A1));
			Assert.Equal("Success", (string)component.AddDocumentToCompany(document, C2));
			Assert.Equal("Success", (string)component.AddDocumentToGroup(document, B1));
			component.LogOff();
			Assert.Equal("Success", (string)component.LogOn(database, "tester", "pw"));
			XElement[] histories = XDocument.Load(database).Root.Elements("history").ToArray();
			// Stored IDs may differ in case, so they are upper-cased before comparing.
			Assert.Equal(A1, ((string)histories[0].Attribute("contacts")).ToUpper());
			Assert.Equal(C2, ((string)histories[1].Attribute("companies")).ToUpper());
			Assert.Equal(B1, ((string)histories[2].Attribute("groups")).ToUpper());
			Assert.All(histories, h => Assert.Equal(document, (string)h.Element("attachment").Attribute("file")));
		}

		private static string Activities(params string[] ids)
		{
			// Expected rows for calls that request only the ACTIVITYID column.
			return string.Concat(ids.Select(id => Element("activity", Tag("activityid", "{" + id + "}"))));
		}

		[Theory, MemberData(nameof(Parts))]
		public void EveryDataMethodAnswersNotConnectedBeforeLogOn(string part)
		{
			object component = Create(part);
			// The "LogO" prefix skips LogOn, LogOnBoolean and LogOff; the DeclaringType check
			// drops methods inherited from object.
			MethodInfo[] methods = component.GetType().GetMethods().Where(m => m.DeclaringType == component.GetType() && !m.Name.StartsWith("LogO")).ToArray();
			// The count fails the test whenever the number of public data methods changes, so new
			// methods must be counted here.
			Assert.Equal(31, methods.Length);
			foreach (MethodInfo method in methods)
			{
				// Value-type parameters get their defaults (false, 0, minimum date) and reference
				// types get null, so the connection check must come before any argument handling.
				object[] arguments = method.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
				// int methods must return -1 and all others the NotConnected text.
				Assert.Equal(method.ReturnType == typeof(int) ? -1 : (object)NotConnected, method.Invoke(component, arguments));
			}
		}

		[Theory, MemberData(nameof(Parts))]
		public void UnknownTableItemAndFieldNamesGiveErrors(string part)
		{
			dynamic component = LoggedOn(part);
			Assert.Equal("Error: invalid table name: Nope", (string)component.GetTableFieldInfo("Nope"));
			Assert.Equal("Error: Invalid item name: Size", (string)component.GetDatabaseInfo("Size"));
			// An unknown column gives an error string from this method, while GetAllActivityData
			// lets the exception escape.
			Assert.StartsWith("Error: System.ArgumentException: Unknown field: NOPE", (string)component.GetCompanyActivityData("REGARDING,NOPE", false));
			Assert.Throws<ArgumentException>(() => component.GetAllActivityData("NOPE", Start, End));
		}

		[Theory, MemberData(nameof(Parts))]
		public void MalformedOrUnknownIDsAndMissingDocumentsGiveErrors(string part)
		{
			dynamic component = LoggedOn(part);
			// An ID that is not a GUID comes back as a FormatException message rather than an
			// exception.
			Assert.StartsWith("Error: System.FormatException", (string)component.GetContactGroupList("12"));
			Assert.StartsWith("Error: System.FormatException", (string)component.GetCompanyContactListSingle("12"));
			Assert.StartsWith("Error: System.FormatException", (string)component.GetGroupContactListSingleDelimited("12"));
			// A trailing comma yields an empty ID; the next line shows no contact was added, so
			// the whole call fails.
			Assert.StartsWith("Error: System.FormatException", (string)component.AddContactsToGroup(A1 + ",", "Big Buyers"));
			Assert.Equal(Pairs(B2, A3), (string)component.GetGroupContactListSingleDelimited(B2));
			// An ID of the wrong kind, an activity or a company where another kind is expected,
			// gives an out-of-range error.
			Assert.StartsWith("Error: System.ArgumentOutOfRangeException", (string)component.GetCompanyContactListSingleDelimited(D1));
			Assert.StartsWith("Error: System.ArgumentOutOfRangeException", (string)component.AddDocumentToContact(database, C1));
			Assert.StartsWith("Error: System.IO.FileNotFoundException", (string)component.AddDocumentToGroup(database + ".missing", B1));
			// None of the failed document calls wrote a history record.
			Assert.Empty(XDocument.Load(database).Root.Elements("history"));
		}

		[Theory, MemberData(nameof(Parts))]
		public void GroupsAreFoundByTheirExactName(string part)
		{
			dynamic component = LoggedOn(part);
			// Group names are matched exactly, so an existing name is refused.
			Assert.Equal("Error: Group Name already exists.", (string)component.CreateGroup("Buyers", "", false, ""));
			Assert.Equal("Error: Parent group does not exist.", (string)component.CreateGroup("New", "", true, "Nope"));
			Assert.Equal("Error: Group does not exist.", (string)component.ClearGroupContacts("New"));
			// A lower-case spelling of an existing group is not found, so lookup is
			// case-sensitive.
			Assert.Equal("Error: Group does not exist.", (string)component.ClearGroupContacts("buyers"));
			Assert.Equal("Error: Group does not exist.", (string)component.AddContactsToGroup(A1, "Nope"));
		}

		[Theory, MemberData(nameof(Parts))]
		public void ClearedActivitiesAreLeftOutUnlessTheFlagTakesThemIn(string part)
		{
			dynamic component = LoggedOn(part);
			// With the flag true the cleared D2 is included, and it appears twice in the reply.
			Assert.Equal(Activities(D2, D1, D2, D3), (string)component.GetCompanyActivityData("ACTIVITYID", true));
			Assert.Equal(Activities(D3, D1), (string)component.GetGroupActivityData("ACTIVITYID", false));
			Assert.Equal(Activities(D2, D3, D1), (string)component.GetActivityTaskList("ACTIVITYID", true, Start, End));
			// With the flag true, A3 is listed through its cleared activity.
			Assert.Equal("{" + A1 + "}\r\n{" + A2 + "}\r\n{" + A3 + "}\r\n", (string)component.GetContactsWithActivities(true));
			Assert.Equal(Pairs(A1, D3, A1, D1, A2, D1, A3, D2), (string)component.GetContactActivityListDelimited(true, false, Start, End));
		}

		[Theory, MemberData(nameof(Parts))]
		public void DateRangesBoundTheActivities(string part)
		{
			dynamic component = LoggedOn(part);
			// A one-month range that covers only D3's start time returns just D3.
			Assert.Equal(Activities(D3), (string)component.GetAllActivityData("ACTIVITYID", new DateTime(2026, 2, 1), new DateTime(2026, 2, 28)));
			Assert.Equal(Activities(D2, D3), (string)component.GetActivityTaskList("ACTIVITYID", true, Start, new DateTime(2026, 2, 28)));
			// Both flags true: cleared activities are eligible and the range applies, leaving only
			// the links to D1.
			Assert.Equal(Pairs(A1, D1, A2, D1), (string)component.GetContactActivityListDelimited(true, true, new DateTime(2026, 3, 1), End));
		}

		[Theory, MemberData(nameof(Parts))]
		public void CustomSubEntityFieldsAreListedOnlyWhereDeclared(string part)
		{
			// Create, not LoggedOn, is used so the copy can be edited before the component opens
			// it.
			dynamic component = Create(part);
			XDocument withoutSubEntity = XDocument.Load(database);
			withoutSubEntity.Root.Element("subentity").Remove();
			withoutSubEntity.Save(database);
			component.LogOn(database, "tester", "pw");
			// Without the subentity element, neither list contains the custom table.
			Assert.DoesNotContain("TBL_ORDER", (string)component.GetMultiSelectFieldList());
			Assert.DoesNotContain("TBL_ORDER", (string)component.GetPicklistFieldInfo());
		}
	}
}
