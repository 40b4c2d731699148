/*
 * Exposes an Act! database to COM clients as a set of calls that return strings. A caller first
 * logs on through LogOn or LogOnBoolean. Either one opens the single ActFramework instance held by
 * the object and sets the bConnected flag, which every other public method except LogOff checks
 * before it touches the database. Query methods fetch companies, contacts, groups, activities,
 * histories or field descriptors through the framework. They write the results into a
 * StringBuilder, either as tab-indented XML-like elements or as lines of braced, upper-cased GUID
 * pairs separated by commas. Update methods create groups, change a group's static contacts and
 * attach files as history records. Most failures come back as returned text that starts with
 * "Error: ", though a few methods have no try block and let exceptions reach the COM caller.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Data;
using System.Collections;
using System.Runtime.InteropServices;
using Act.Framework;
using Act.Shared;
using Act.Shared.Collections;
using Act.Framework.Database;
using Act.Framework.MutableEntities;
using Act.Framework.Histories;
using Act.Framework.Contacts;
using Act.Framework.Companies;
using Act.Framework.Groups;
using Act.Framework.Activities;
using Act.Framework.SupplementalFiles;
using Act.Framework.ComponentModel;
using Act.Framework.PickLists;
using Act.Framework.CustomEntities;

namespace ObriNia
{

    /// <summary>
    /// AutoDual makes COM generate a dual class interface from the public methods, so scripting
    /// clients can bind late and typed clients can bind early. The ProgId is the name a COM client
    /// uses to create the object. Each instance holds its own framework session, so a client has to
    /// log on through the same instance it later queries.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("TelronexQuery.Act2005COM")]
    public class Act2005COM
	{
		#region constants

		/// <summary>
		/// These separators build every output string. The XML-like outputs indent child elements
		/// with one or two tabs and end lines with CR LF. The delimited outputs wrap each entity
		/// GUID in braces, join a pair with a comma and end each pair with CR LF.
		/// </summary>
		private const string	_crlf = "\r\n";
		private const string	_tab = "\t";
		private const string _openBrace = "{";
		private const string _closeBrace = "}";
		private const string _comma = ",";
		private const string _semicolon = ";";
		private const string _space = " ";
		private const string _MBSuffix = "MB";
		private const string _shortApplicationName = "Reporting4Act!";
		private const string _longApplicationName = "Reporting4Act! - Powered by Telronex Query";
		private const string _successMessage = "Success";
		private const string _errorMessagePrefix = "Error: ";
		/// <summary>
		/// Every string-returning public method except LogOn and LogOff returns this text when
		/// bConnected is false. GetContactActivityCount cannot return text, so it returns -1 in the
		/// same case.
		/// </summary>
		private const string _errorNotConnected = "Error: Not connected to Act! database.";
		private const string _errorInvalidTableNamePrefix = "Error: invalid table name: ";
		private const string _errorContactListEmptyForIDPrefix = "Error: Contact list is empty for ID: ";
		/// <summary>
		/// CreateGroup returns this when an existing group already matches the requested name, and
		/// it does so before any group is created.
		/// </summary>
		private const string _errorGroupNameAlreadyExists = "Error: Group Name already exists.";
		private const string _errorGroupDoesNotExist = "Error: Group does not exist.";
		private const string _errorParentGroupDoesNotExist = "Error: Parent group does not exist.";
		private const string _errorInvalidItemNamePrefix = "Error: Invalid item name: ";
		/// <summary>
		/// AddContactsToGroup appends this prefix, followed by the number of pieces that Split(',')
		/// produced, after the success text. The caller can then compare that count with the number
		/// of IDs it meant to send.
		/// </summary>
		private const string _contactIDCountAfterSplitPrefix = "Notes: Contact ID count after Split(','): ";
		private const string _receivedContactIDListPrefix = "Received Contact ID List: ";

		//Table names
		private const string _tableNameActivity = "ACTIVITY";
		/// <summary>
		/// GetTableFieldInfo switches on the upper-cased input against these names, so they must
		/// stay in upper case or no input could ever match them.
		/// </summary>
		private const string _tableNameCompany = "COMPANY";
		private const string _tableNameContact = "CONTACT";
		private const string _tableNameGroup = "GROUP";
		private const string _tableNameHistory = "HISTORY";
		private const string _tableNameNote = "NOTE";
		private const string _tableNameOpportunity = "OPPORTUNITY";

		//Field names
		private const string _fieldNameActivityID = "ACTIVITYID";
		/// <summary>
		/// Callers' field lists are compared after ToUpper against these names. ACTIVITYID,
		/// COMPANYID and GROUPID are written from the entity objects themselves and are never
		/// looked up as activity field descriptors. STARTTIME is looked up only in
		/// GetAllActivityData to build its sort and date filter.
		/// </summary>
		private const string _fieldNameCompanyID = "COMPANYID";
		private const string _fieldNameGroupID = "GROUPID";
		private const string _fieldNameStartTime = "STARTTIME";

		//Table.Fields
		private const string _tableFieldNameContactFirstName = "TBL_CONTACT.FIRSTNAME";
		/// <summary>
		/// These qualified names are passed, with true, to the framework's field-descriptor
		/// lookups. The first-name, group-name and company-name descriptors only build ascending
		/// sort criteria for lookups by ID or by membership. The group description descriptor is
		/// used in CreateGroup to write the description through SetValue.
		/// </summary>
		private const string _tableFieldNameGroupName = "TBL_GROUP.NAME";
		private const string _tableFieldNameCompanyName = "TBL_COMPANY.NAME";
		private const string _tableFieldNameGroupDescription = "TBL_GROUP.DESCRIPTION";

		//Database Item names
		private const string _databaseInfoItemActualSize = "DATABASEACTUALSIZE";
		/// <summary>
		/// GetDatabaseInfo matches the upper-cased item name against these five keys, so they must
		/// stay in upper case. Any other name yields the invalid-item error.
		/// </summary>
		private const string _databaseInfoItemPath = "DATABASEPATH";
		private const string _databaseInfoItemEngine = "ENGINE";
		private const string _databaseInfoItemMachine = "MACHINE";
		private const string _databaseInfoItemSchemaVersion = "SCHEMAVERSION";

		/// <summary>
		/// GetPicklistFieldInfo compares each pick-list ID's ToString() with this text and skips
		/// the field on a match. Guid.ToString() without a format argument uses this hyphenated,
		/// lower-case form, so the comparison is plain string equality.
		/// </summary>
		private const string _guidZero = "00000000-0000-0000-0000-000000000000";

		//XML tags
		private const string	_xmlLT = "<";
		private const string	_xmlLTClose = "</";
		private const string	_xmlGT = ">";
		/// <summary>
		/// This header and the VFPData root frame the documents built by GetTableFieldInfo,
		/// GetMultiSelectFieldList and GetPicklistFieldInfo. The encoding it names is only text
		/// inside the returned .NET string. GetActivityFieldValues writes the VFPData root without
		/// this header, and the activity and membership lists have no root at all.
		/// </summary>
		private const string	_xmlHeaderTag = "<?xml version = \"1.0\" encoding=\"Windows-1252\" standalone=\"yes\"?>";
		private const string	_xmlTagVFPData = "<VFPData>";
		private const string	_xmlTagVFPDataClose = "</VFPData>";
		private const string	_xmlTagAccessorName = "<accessorname>";
		private const string	_xmlTagAccessorNameClose = "</accessorname>";
		private const string	_xmlTagAccessorType = "<accessortype>";
		private const string	_xmlTagAccessorTypeClose = "</accessortype>";
		private const string	_xmlTagActivity = "<activity>";
		private const string	_xmlTagActivityClose = "</activity>";
		private const string	_xmlTagActivityID = "<activityid>";
		private const string	_xmlTagActivityIDClose = "</activityid>";
		private const string	_xmlTagActivityType = "<activitytype>";
		private const string	_xmlTagActivityTypeClose = "</activitytype>";
		private const string	_xmlTagActivityTypeID = "<activitytypeid>";
		private const string	_xmlTagActivityTypeIDClose = "</activitytypeid>";
		private const string	_xmlTagActivityValue = "<activityvalue>";
		private const string	_xmlTagActivityValueClose = "</activityvalue>";
		private const string	_xmlTagActType = "<acttype>";
		private const string	_xmlTagActTypeClose = "</acttype>";
		private const string	_xmlTagAttributeCount = "<attributecount>";
		private const string	_xmlTagAttributeCountClose = "</attributecount>";
		private const string	_xmlTagColumnName = "<columnname>";
		private const string	_xmlTagColumnNameClose = "</columnname>";
		private const string	_xmlTagCompanyContact = "<companycontact>";
		private const string	_xmlTagCompanyContactClose = "</companycontact>";
		/// <summary>
		/// Unlike the other tags, the COMPANYID, CONTACTID and GROUPID tags are upper case. A
		/// consumer that matches element names case-sensitively must use them exactly as written
		/// here.
		/// </summary>
		private const string	_xmlTagCompanyID = "<COMPANYID>";
		private const string	_xmlTagCompanyIDClose = "</COMPANYID>";
		private const string	_xmlTagContactAccessor = "<contactAccessor>";
		private const string	_xmlTagContactAccessorClose = "</contactAccessor>";
		private const string	_xmlTagContactActivity = "<contactactivity>";
		private const string	_xmlTagContactActivityClose = "</contactactivity>";
		private const string	_xmlTagContactID = "<CONTACTID>";
		private const string	_xmlTagContactIDClose = "</CONTACTID>";
		private const string	_xmlTagDisplayName = "<displayname>";
		private const string	_xmlTagDisplayNameClose = "</displayname>";
		private const string	_xmlTagField = "<field>";
		private const string	_xmlTagFieldClose = "</field>";
		private const string	_xmlTagGroupContact = "<groupcontact>";
		private const string	_xmlTagGroupContactClose = "</groupcontact>";
		private const string	_xmlTagGroupID = "<GROUPID>";
		private const string	_xmlTagGroupIDClose = "</GROUPID>";
		private const string	_xmlTagHistoryType = "<historytype>";
		private const string	_xmlTagHistoryTypeClose = "</historytype>";
		private const string	_xmlTagHistoryTypeID = "<historytypeid>";
		private const string	_xmlTagHistoryTypeIDClose = "</historytypeid>";
		private const string	_xmlTagMultiSelect = "<multiselect>";
		private const string	_xmlTagMultiSelectClose = "</multiselect>";
		private const string	_xmlTagName = "<name>";
		private const string	_xmlTagNameClose = "</name>";
		private const string	_xmlTagPickListID = "<picklistid>";
		private const string	_xmlTagPickListIDClose = "</picklistid>";
		private const string	_xmlTagPickListShowDesc = "<picklistshowdesc>";
		private const string	_xmlTagPickListShowDescClose = "</picklistshowdesc>";
		private const string	_xmlTagPickListType = "<picklisttype>";
		private const string	_xmlTagPickListTypeClose = "</picklisttype>";
		private const string	_xmlTagTableName = "<tablename>";
		private const string	_xmlTagTableNameClose = "</tablename>";

		#endregion

		#region public methods

		#region privates

		/// <summary>
		/// Set to true only after ActFwk.LogOn returns without throwing, and set to false by
		/// LogOff. A failed log-on attempt leaves the flag as it was, so a second, failed LogOn
		/// after a good one still leaves the object marked as connected.
		/// </summary>
		private bool	bConnected;
        /// <summary>
        /// One framework instance is created with the object and shared by every call. All queries
        /// and updates run against whatever database the last successful LogOn opened on it.
        /// </summary>
        private Act.Framework.ActFramework ActFwk = new Act.Framework.ActFramework();

		#endregion

        // Constructor
        public Act2005COM()
        {
        }
		/// <summary>
		/// The PAD file path, user name and password go straight to the framework. On success it
		/// returns "Success". On failure it returns "Error: " plus only the exception's Message,
		/// not the full ToString() text that the other methods return.
		/// </summary>
		public string LogOn(string sPADFilePath, string sActUserName, string sUserPassword)
		{
			try 
			{
                ActFwk.LogOn(sPADFilePath, sActUserName, sUserPassword);

                bConnected = true;
                return _successMessage;
			}
                catch (Exception e)
                {
                return _errorMessagePrefix + e.Message;
                }
		}

        /// <summary>
        /// Does the same log-on as LogOn but reduces the result to true or false. The exception and
        /// its message are discarded, so a caller that needs the reason should use LogOn instead.
        /// </summary>
        public bool LogOnBoolean(string sPADFilePath, string sActUserName, string sUserPassword)
		{
			try 
			{
                ActFwk.LogOn(sPADFilePath, sActUserName, sUserPassword);
                bConnected = true;
                return true;
			}
			catch
			{
				return false;
			}


		}

		/// <summary>
		/// Has no connection check and no try block. An exception from ActFwk.LogOff reaches the
		/// caller, and bConnected then stays as it was because the assignment is skipped. When the
		/// method returns at all, it returns true.
		/// </summary>
		public bool LogOff()
		{
                ActFwk.LogOff();
                bConnected = false;
                return true;
        }

		/// <summary>
		/// Maps a table name, in any letter case, to the matching framework descriptor array and
		/// writes one field element per descriptor. Each element carries the name, table, column,
		/// display name, Act field type and attribute count. For example "contact" becomes
		/// "CONTACT" and selects the contact descriptors. An unknown name such as "deals" returns
		/// the invalid-table error with the caller's original spelling.
		/// </summary>
		public string GetTableFieldInfo( string sTableName)
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}

			try 
			{
                DBFieldDescriptor[] fieldDescriptors;

                // The capacity is only a starting size. The builder grows as needed, so large
                // schemas are not cut off.
                StringBuilder fieldInfo = new StringBuilder(10000);

                // A null table name throws here, inside the try, so it comes back as "Error: "
                // text rather than as an exception.
                string sCaseTableName = sTableName.ToUpper();

                switch (sCaseTableName)
                {
                    case _tableNameActivity:
                        fieldDescriptors = ActFwk.Activities.GetFieldDescriptors();
                        break;
                    case _tableNameCompany:
                        fieldDescriptors = ActFwk.Companies.GetCompanyFieldDescriptors();
                        break;
                    case _tableNameContact:
                        fieldDescriptors = ActFwk.Contacts.GetContactFieldDescriptors();
                        break;
                    case _tableNameGroup:
                        fieldDescriptors = ActFwk.Groups.GetGroupFieldDescriptors();
                        break;
                    case _tableNameHistory:
                        fieldDescriptors = ActFwk.Histories.GetFieldDescriptors();
                        break;
                    case _tableNameNote:
                        fieldDescriptors = ActFwk.Notes.GetFieldDescriptors();
                        break;
                    case _tableNameOpportunity:
                        fieldDescriptors = ActFwk.Opportunities.GetFieldDescriptors();
                        break;
                    default:
                        return _errorInvalidTableNamePrefix + sTableName;
                }


                fieldInfo.Append(_xmlHeaderTag + _crlf + _xmlTagVFPData + _crlf);
                for (int i = 0; i < fieldDescriptors.GetLength(0); i++)
                {
                    fieldInfo.Append(_xmlTagField + _crlf);
                    fieldInfo.Append(_xmlTagName + fieldDescriptors[i].Name + _xmlTagNameClose + _crlf);
                    fieldInfo.Append(_xmlTagTableName + fieldDescriptors[i].TableName + _xmlTagTableNameClose + _crlf);
                    fieldInfo.Append(_xmlTagColumnName + fieldDescriptors[i].ColumnName + _xmlTagColumnNameClose + _crlf);
                    fieldInfo.Append(_xmlTagDisplayName + fieldDescriptors[i].DisplayName + _xmlTagDisplayNameClose + _crlf);
                    fieldInfo.Append(_xmlTagActType + fieldDescriptors[i].ACTFieldType + _xmlTagActTypeClose + _crlf);
                    // No CR LF is written after the attribute count, so the closing field tag
                    // follows on the same line. A parser that reads this document line by line
                    // would see both elements on one line.
                    fieldInfo.Append(_xmlTagAttributeCount + fieldDescriptors[i].Attributes.Count + _xmlTagAttributeCountClose);
                    fieldInfo.Append(_xmlTagFieldClose + _crlf);
                }
                fieldInfo.Append(_xmlTagVFPDataClose);

                return fieldInfo.ToString();
			}
			catch (Exception e)
			{
				// e.ToString() includes the exception type, the message and the stack trace. The
				// returned text can therefore span several lines, but it still starts with "Error:
				// ".
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Collects the field descriptors of the company, contact, group and activity record types
		/// plus every custom sub-entity. It then reports each field that has a pick-list attribute
		/// marked multi-select, writing its name, table and column.
		/// </summary>
		public string GetMultiSelectFieldList()
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}

			try 
			{
                // The built-in record types always come first, in the order company, contact,
                // group, activity, and that order fixes the order of fields in the output.
                FieldDescriptorCollection[] fdCollections = 
                {
                    ActFwk.Fields.GetFields(RecordType.Company),
                    ActFwk.Fields.GetFields(RecordType.Contact),
                    ActFwk.Fields.GetFields(RecordType.Group),
                    ActFwk.Fields.GetFields(RecordType.Activity)
                };

                // if there are custom subentities, add them to the collection of subentities
                CustomEntityDescriptor[] customSubEntityDescriptors = ActFwk.CustomEntities.GetCustomSubEntities();
                // Custom sub-entity fields are appended after the built-in record types.
                if (customSubEntityDescriptors.Length > 0)
                {
                    // With two custom sub-entities the new array has 4 + 2 = 6 slots. Slots 0 to 3
                    // keep the built-in collections and slots 4 and 5 get the custom fields, in
                    // the order GetCustomSubEntities returned them.
                    FieldDescriptorCollection[] builtInCollections = fdCollections;
                    fdCollections = new FieldDescriptorCollection[builtInCollections.Length + customSubEntityDescriptors.Length];
                    for (int i = 0; i < builtInCollections.Length; i++)
                    {
                        fdCollections[i] = builtInCollections[i];
                    }
                    for (int i = 0; i < customSubEntityDescriptors.Length; i++)
                    {
                        fdCollections[i + builtInCollections.Length] = ActFwk.Fields.GetFields(customSubEntityDescriptors[i]);
                    }
                }


                StringBuilder fieldInfo = new StringBuilder(10000);

                fieldInfo.Append(_xmlHeaderTag + _crlf + _xmlTagVFPData + _crlf);
                for (int i = 0; i < fdCollections.Length; i++)
                {
                    foreach (FieldDescriptor fieldDescriptor in fdCollections[i])
                    {
                        // Every attribute of a field is examined. A field that carried more than
                        // one qualifying pick-list attribute would be written once per attribute,
                        // not once per field.
                        foreach (FieldDescriptorAttribute fieldDescriptorAttribute in fieldDescriptor.Attributes)
                        {
                            if (fieldDescriptorAttribute.FieldProperty == FieldProperty.PickList) //Indicates Picklist type field
                            {
                                // The cast relies on attributes flagged FieldProperty.PickList
                                // being PickListAttribute instances. Any exception raised here is
                                // caught below and returned as error text.
                                if (((PickListAttribute)fieldDescriptorAttribute).IsMultiSelect == true) // Pick List is multi select 
                                {
                                    fieldInfo.Append(_xmlTagField + _crlf);
                                    fieldInfo.Append(_xmlTagName + fieldDescriptor.Name + _xmlTagNameClose + _crlf);
                                    fieldInfo.Append(_xmlTagTableName + fieldDescriptor.TableName + _xmlTagTableNameClose + _crlf);
                                    fieldInfo.Append(_xmlTagColumnName + fieldDescriptor.ColumnName + _xmlTagColumnNameClose + _crlf);
                                    fieldInfo.Append(_xmlTagFieldClose + _crlf);
                                }

                            }
                        }
                    }
                }
                fieldInfo.Append(_xmlTagVFPDataClose);

                return fieldInfo.ToString();

			} 
			catch (Exception e) 
			{
				return _errorMessagePrefix + e.ToString();
			}
		}
		
		/// <summary>
		/// Uses the same set of built-in and custom sub-entity field collections as
		/// GetMultiSelectFieldList. It reports every pick-list attribute whose ID is not the
		/// all-zero text, adding the pick-list ID, type, show-description flag and multi-select
		/// flag to the name, table and column.
		/// </summary>
		public string GetPicklistFieldInfo ()
		{
			if (!bConnected)
			{
				return _errorNotConnected;
			}

			try 
			{
                FieldDescriptorCollection[] fdCollections = 
				{
                    ActFwk.Fields.GetFields(RecordType.Company),
                    ActFwk.Fields.GetFields(RecordType.Contact),
                    ActFwk.Fields.GetFields(RecordType.Group),
                    ActFwk.Fields.GetFields(RecordType.Activity)
				};

                CustomEntityDescriptor[] customSubEntityDescriptors = ActFwk.CustomEntities.GetCustomSubEntities();
                // The merged array is built separately and assigned back only after it is fully
                // filled, so fdCollections is never left half-populated. The order is the four
                // built-in collections followed by the custom ones.
                if (customSubEntityDescriptors.Length != 0)
                {
                    FieldDescriptorCollection[] allEntities = new FieldDescriptorCollection[fdCollections.Length + customSubEntityDescriptors.Length];
                    // Custom entities follow the built-in collections.
                    for (int i = 0; i < fdCollections.Length; ++i)
                    {
                        allEntities[i] = fdCollections[i];
                    }
                    for (int i = 0; i < customSubEntityDescriptors.Length; i++)
                    {
                        allEntities[i + fdCollections.Length] = ActFwk.Fields.GetFields(customSubEntityDescriptors[i]);
                    }

                    fdCollections = allEntities;
                }

                StringBuilder fieldInfo = new StringBuilder(10000);
                fieldInfo.Append(_xmlHeaderTag + _crlf + _xmlTagVFPData + _crlf);
                for (int i = 0; i < fdCollections.Length; i++)
                {
                    foreach (FieldDescriptor fieldDescriptor in fdCollections[i])
                    {
                        foreach (FieldDescriptorAttribute fieldDescriptorAttribute in fieldDescriptor.Attributes)
                        {
                            if (fieldDescriptorAttribute.FieldProperty == FieldProperty.PickList)  //Indicates Picklist type field
                            {
                                Guid pickListId = ((PickListAttribute)fieldDescriptorAttribute).PickListID;
                                if (pickListId.ToString() != _guidZero)
                                {
                                    fieldInfo.Append(_xmlTagField + _crlf);
                                    fieldInfo.Append(_xmlTagName + fieldDescriptor.Name + _xmlTagNameClose + _crlf);
                                    fieldInfo.Append(_xmlTagTableName + fieldDescriptor.TableName + _xmlTagTableNameClose + _crlf);
                                    fieldInfo.Append(_xmlTagColumnName + fieldDescriptor.ColumnName + _xmlTagColumnNameClose + _crlf);
                                    // The pick-list ID is written with Guid's default lower-case,
                                    // hyphenated form and without braces, unlike the upper-cased,
                                    // braced entity IDs elsewhere in the file.
                                    fieldInfo.Append(_xmlTagPickListID + pickListId.ToString() + _xmlTagPickListIDClose + _crlf);
                                    // The pick-list type is written through its ToString().
                                    // ShowDescription and IsMultiSelect are bools and appear as
                                    // "True" or "False".
                                    fieldInfo.Append(_xmlTagPickListType + ((PickListAttribute)fieldDescriptorAttribute).PickListType + _xmlTagPickListTypeClose + _crlf);
                                    fieldInfo.Append(_xmlTagPickListShowDesc + ((PickListAttribute)fieldDescriptorAttribute).ShowDescription + _xmlTagPickListShowDescClose + _crlf);
                                    fieldInfo.Append(_xmlTagMultiSelect + ((PickListAttribute)fieldDescriptorAttribute).IsMultiSelect + _xmlTagMultiSelectClose + _crlf);
                                    fieldInfo.Append(_xmlTagFieldClose + _crlf);
                                }
                            }
                        }

                    }
                }
                fieldInfo.Append(_xmlTagVFPDataClose);

                return fieldInfo.ToString();
			}
			catch (Exception e)
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// For every company, fetches its activities sorted by start time over a fixed wide date
		/// window and writes one activity element per activity. The element holds the
		/// comma-separated fields in the order requested. ACTIVITYID and COMPANYID, in any case,
		/// are taken from the objects, and all other names are read through activity field
		/// descriptors. The result has no XML header or root and is an empty string when no
		/// activity matches.
		/// </summary>
		public string GetCompanyActivityData(string sFieldList, bool bIncludeCleared)
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}
        
			try
			{
                // The companies come from GetCompanies(null). An activity linked to several
                // companies is written once under each of them, with that company's ID.
                CompanyList cList = ActFwk.Companies.GetCompanies(null);
                ActivityList actList;
                StringBuilder sb = new StringBuilder(100000);
                // Split does not trim, so "ACTIVITYID, STARTTIME" yields " STARTTIME" with a
                // leading space. That name is used as written both for the descriptor lookup and
                // as the element name.
                string[] sFields = sFieldList.Split(',');
                // The descriptors are resolved once per request instead of once per activity.
                // Slots for the ACTIVITYID and COMPANYID names stay null, and the switch below
                // handles those names before any slot is read. The two arrays must stay
                // index-aligned.
                DBFieldDescriptor[] DBFDs = new DBFieldDescriptor[sFields.GetLength(0)];
                for (int i = 0; i < sFields.GetLength(0); i++)
                {
                    if ((sFields[i].ToUpper() != _fieldNameCompanyID) && (sFields[i].ToUpper() != _fieldNameActivityID))
                    {
                        DBFDs[i] = ActFwk.Activities.GetFieldDescriptor(sFields[i]);
                    }
                }
                ActivitySortCriteria activitySortCriteria = new ActivitySortCriteria(new ActivityFieldDescriptor(ActivityField.StartTime), ListSortDirection.Ascending);
                System.Collections.ArrayList alFilterCriteria = new System.Collections.ArrayList();

                // Compares IsCleared with 0. When bIncludeCleared is false this is the only
                // filter, so only activities that are not cleared are returned. When it is true
                // the filter array is empty.
                ActivityComparisonFilterCriteria activityComparisonFilterCriteria = new ActivityComparisonFilterCriteria(new ActivityFieldDescriptor(ActivityField.IsCleared),
                                                                                        Act.Framework.ComparisonFilterCriteria.Operation.Equals, 0);
                if (!bIncludeCleared)
                    alFilterCriteria.Add(activityComparisonFilterCriteria);

                // ToArray with an element type produces a real IActivityFilterCriteria[] that the
                // framework call can accept. A plain object[] would fail the cast.
                IActivityFilterCriteria[] activityFilterCriteria = (IActivityFilterCriteria[])alFilterCriteria.ToArray(typeof(IActivityFilterCriteria));

                DateTime dStart = new DateTime(1950, 1, 1, 0, 0, 0, 0);
                DateTime dEnd = new DateTime(2050, 1, 1, 0, 0, 0, 0);
                for (int i = 0; i < cList.Count; i++)
                {
                        // The same sort criteria, filter array and date window are reused for
                        // every company, so the activities within one company appear in ascending
                        // start-time order.
                        actList = ActFwk.Activities.GetActivitiesForCompany(activitySortCriteria, activityFilterCriteria, cList[i], dStart,
                                                                            dEnd, FirstInstanceRestriction.All, false);
                    if (actList.Count > 0)
                    {
                        for (int j = 0; j < actList.Count; j++)
                        {
                            sb.Append(_tab + _xmlTagActivity + _crlf);
                            for (int k = 0; k < sFields.GetLength(0); k++)
                            {
                                // The field name is upper-cased only for matching. For example
                                // "activityid" hits the first case and is written with the fixed
                                // lower-case activityid tag, while other names keep the caller's
                                // spelling as the element name.
                                switch (sFields[k].ToUpper())
                                {
                                    case _fieldNameActivityID:
                                        // The GUID is upper-cased and wrapped in braces, for
                                        // example {0F1E...}, matching the delimited outputs
                                        // elsewhere in the file.
                                        sb.Append(_tab + _tab + _xmlTagActivityID + _openBrace);
                                        sb.Append(actList[j].ActivityId.ToString().ToUpper());
                                        sb.Append(_closeBrace + _xmlTagActivityIDClose + _crlf);
                                        break;
                                    case _fieldNameCompanyID:
                                        sb.Append(_tab + _tab + _xmlTagCompanyID + _openBrace);
                                        sb.Append(cList[i].ID.ToString().ToUpper());
                                        sb.Append(_closeBrace + _xmlTagCompanyIDClose + _crlf);
                                        break;
                                    default:
                                        // DateTime fields go through FixDateTime so the reporting
                                        // side gets year-month-dayThh:mm:ss. Other values use
                                        // ToString, which is culture dependent, and are XML-escaped.
                                        // A null value is written as an empty element.
                                        if (DBFDs[k].ACTFieldType == FieldDataType.DateTime)
                                            sb.Append(_tab + _tab + _xmlLT + sFields[k] + _xmlGT + (DBFDs[k].GetValue(actList[j]) is DateTime dValue ? FixDateTime(dValue) : "") + _xmlLTClose + sFields[k] + _xmlGT + _crlf);
                                        else
                                            sb.Append(_tab + _tab + _xmlLT + sFields[k] + _xmlGT + System.Security.SecurityElement.Escape(Convert.ToString(DBFDs[k].GetValue(actList[j]))) + _xmlLTClose + sFields[k] + _xmlGT + _crlf);
                                        break;
                                }
                            }
                            sb.Append(_tab + _xmlTagActivityClose + _crlf);
                        }
                    }

                }
                return sb.ToString();

            }
            catch (Exception e)
            {
                return _errorMessagePrefix + e.ToString();
            }
        }

        /// <summary>
        /// Does the same as GetCompanyActivityData but walks every group instead of every company.
        /// GROUPID replaces COMPANYID as the name filled from the entity, and its value is the
        /// group's ID. An activity linked to several groups appears once per group.
        /// </summary>
        public string GetGroupActivityData(string sFieldList, bool bIncludeCleared)
        {
            if (!bConnected)
            {
                return _errorNotConnected;
            }

            try
            {
                GroupList gList = ActFwk.Groups.GetGroups(null);
                ActivityList actList;
                StringBuilder sb = new StringBuilder(100000);
                string[] sFields = sFieldList.Split(',');
                DBFieldDescriptor[] DBFDs = new DBFieldDescriptor[sFields.GetLength(0)];
                for (int i = 0; i < sFields.GetLength(0); i++)
                {
                    // As in the company version, slots for GROUPID and ACTIVITYID stay null
                    // because the switch below writes those names before any descriptor is read.
                    if ((sFields[i].ToUpper() != _fieldNameGroupID) && (sFields[i].ToUpper() != _fieldNameActivityID))
                    {
                        DBFDs[i] = ActFwk.Activities.GetFieldDescriptor(sFields[i]);
                    }
                }
                ActivitySortCriteria activitySortCriteria = new ActivitySortCriteria(new ActivityFieldDescriptor(ActivityField.StartTime), ListSortDirection.Ascending);
                System.Collections.ArrayList alFilterCriteria = new System.Collections.ArrayList();

                ActivityComparisonFilterCriteria activityComparisonFilterCriteria = new ActivityComparisonFilterCriteria(new ActivityFieldDescriptor(ActivityField.IsCleared),
                                                                                        Act.Framework.ComparisonFilterCriteria.Operation.Equals, 0);
                if (!bIncludeCleared)
                    alFilterCriteria.Add(activityComparisonFilterCriteria);

                IActivityFilterCriteria[] activityFilterCriteria = (IActivityFilterCriteria[])alFilterCriteria.ToArray(typeof(IActivityFilterCriteria));

                DateTime dStart = new DateTime(1950, 1, 1, 0, 0, 0, 0);
                DateTime dEnd = new DateTime(2050, 1, 1, 0, 0, 0, 0);
                for (int i = 0; i < gList.Count; i++)
                {
                        // Each call passes a single group from the list, together with the shared
                        // sort, filter and fixed date window.
                        actList = ActFwk.Activities.GetActivitiesForGroups(activitySortCriteria, activityFilterCriteria, gList[i],
                                                                            dStart, dEnd, FirstInstanceRestriction.All, false);
                    if (actList.Count > 0)
                    {
                        for (int j = 0; j < actList.Count; j++)
                        {
                            sb.Append(_tab + _xmlTagActivity + _crlf);
                            for (int k = 0; k < sFields.GetLength(0); k++)
                            {
                                switch (sFields[k].ToUpper())
                                {
                                    case _fieldNameActivityID:
                                        sb.Append(_tab + _tab + _xmlTagActivityID + _openBrace);
                                        sb.Append(actList[j].ActivityId.ToString().ToUpper());
                                        sb.Append(_closeBrace + _xmlTagActivityIDClose + _crlf);
                                        break;
                                    case _fieldNameGroupID:
                                        sb.Append(_tab + _tab + _xmlTagGroupID + _openBrace);
                                        sb.Append(gList[i].ID.ToString().ToUpper());
                                        sb.Append(_closeBrace + _xmlTagGroupIDClose + _crlf);
                                        break;
                                    default:
                                        if (DBFDs[k].ACTFieldType == FieldDataType.DateTime)
                                            sb.Append(_tab + _tab + _xmlLT + sFields[k] + _xmlGT + (DBFDs[k].GetValue(actList[j]) is DateTime dValue ? FixDateTime(dValue) : "") + _xmlLTClose + sFields[k] + _xmlGT + _crlf);
                                        else
                                            sb.Append(_tab + _tab + _xmlLT + sFields[k] + _xmlGT + System.Security.SecurityElement.Escape(Convert.ToString(DBFDs[k].GetValue(actList[j]))) + _xmlLTClose + sFields[k] + _xmlGT + _crlf);
                                        break;
                                }
                            }
                            sb.Append(_tab + _xmlTagActivityClose + _crlf);
                        }
                    }

                }
                return sb.ToString();

            }
            catch (Exception e)
            {
                return _errorMessagePrefix + e.ToString();
            }
        }

		/// <summary>
		/// Lists all activities in the dStart to dEnd range, sorted by start time, with the
		/// requested fields. Cleared activities are not filtered out. There is no try block, so any
		/// exception, including one from an unknown field name, reaches the COM caller instead of
		/// coming back as "Error: " text.
		/// </summary>
		public string GetAllActivityData(string sFieldList, DateTime dStart, DateTime dEnd)
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}

                StringBuilder sb = new StringBuilder(100000);
                ActivityList actList;

                // The start-time descriptor is looked up by name and cast. It is used both for
                // sorting and for the date filter, so it must resolve to an
                // ActivityFieldDescriptor or the cast throws.
                ActivityFieldDescriptor startTime = (ActivityFieldDescriptor)ActFwk.Activities.GetFieldDescriptor(_fieldNameStartTime);

                ActivitySortCriteria activitySortCriteria = new ActivitySortCriteria(startTime, ListSortDirection.Ascending);

                DateTime dMinDate = new DateTime(1950, 1, 1, 0, 0, 0, 0);
                DateTime dMaxDate = new DateTime(2050, 1, 1, 0, 0, 0, 0);

                // The filter bounds the start time by the fixed wide window, while dStart and dEnd
                // are passed separately to GetActivityList. The array is declared with the
                // interface type but created as ActivityDateFilterCriteria[], which array
                // covariance allows.
                IActivityFilterCriteria[] activityDateFilterCriteria = new ActivityDateFilterCriteria[1];
                activityDateFilterCriteria[0] = new ActivityDateFilterCriteria(startTime, dMinDate, dMaxDate);

                actList = ActFwk.Activities.GetActivityList(activitySortCriteria, activityDateFilterCriteria, dStart, dEnd);


                string[] sFields = sFieldList.Split(',');
                DBFieldDescriptor[] DBFDs = new DBFieldDescriptor[sFields.GetLength(0)];
                for (int i = 0; i < sFields.GetLength(0); i++)
                {
                    // Only ACTIVITYID is special here. Every other name, including COMPANYID, is
                    // looked up as an activity field descriptor.
                    if (sFields[i].ToUpper() != _fieldNameActivityID)
                        DBFDs[i] = ActFwk.Activities.GetFieldDescriptor(sFields[i]);
                }

                for (int i = 0; i < actList.Count; i++)
                {
                    sb.Append(_tab + _xmlTagActivity + _crlf);
                    for (int j = 0; j < sFields.GetLength(0); j++)
                    {
                        if (sFields[j].ToUpper() == _fieldNameActivityID)
                        {
                            sb.Append(_tab + _tab + _xmlTagActivityID + _openBrace);
                            sb.Append(actList[i].ActivityId.ToString().ToUpper());
                            sb.Append(_closeBrace + _xmlTagActivityIDClose + _crlf);
                        }
                        else
                        {
                            if (DBFDs[j].ACTFieldType == FieldDataType.DateTime)
                                sb.Append(_tab + _tab + _xmlLT + sFields[j] + _xmlGT + (DBFDs[j].GetValue(actList[i]) is DateTime dValue ? FixDateTime(dValue) : "") + _xmlLTClose + sFields[j] + _xmlGT + _crlf);
                            else
                                sb.Append(_tab + _tab + _xmlLT + sFields[j] + _xmlGT + System.Security.SecurityElement.Escape(Convert.ToString(DBFDs[j].GetValue(actList[i]))) + _xmlLTClose + sFields[j] + _xmlGT + _crlf);
                        }
                    }
                    sb.Append(_tab + _xmlTagActivityClose + _crlf);
                }
                return sb.ToString();
		}

        /// <summary>
        /// Fetches task-list items whose start time lies between dStart and dEnd, optionally
        /// dropping cleared ones, and writes the requested fields per item in the same element
        /// format as the other activity exports.
        /// </summary>
        public string GetActivityTaskList(string sFieldList, bool bIncludeCleared, DateTime dStart, DateTime dEnd)
        {
            if (!bConnected)
            {
                return _errorNotConnected;
            }

            try
            {
                StringBuilder sb = new StringBuilder(100000);
                System.Collections.ArrayList alFilterCriteria = new System.Collections.ArrayList();
                System.Collections.ArrayList alActivities = new System.Collections.ArrayList();

                ActivityFieldDescriptor startTimeField = new ActivityFieldDescriptor(ActivityField.StartTime);

                ActivityFieldDescriptor isClearedField = new ActivityFieldDescriptor(ActivityField.IsCleared);

                ActivitySortCriteria activitySortCriteria = new ActivitySortCriteria(startTimeField, ListSortDirection.Ascending);

                // The date range is applied twice: as a start-time filter criterion and as the
                // dStart and dEnd arguments to GetTaskListItems. An item must satisfy both.
                ActivityDateFilterCriteria activityDateFilterCriteria = new ActivityDateFilterCriteria(startTimeField, dStart, dEnd);
                alFilterCriteria.Add(activityDateFilterCriteria);

                if (!bIncludeCleared)
                {
                    ActivityComparisonFilterCriteria activityComparisonFilterCriteria = new ActivityComparisonFilterCriteria(isClearedField,
                                                                                            Act.Framework.ComparisonFilterCriteria.Operation.Equals, 0);

                    alFilterCriteria.Add(activityComparisonFilterCriteria);
                }


                IActivityFilterCriteria[] activityFilterCriteria = (IActivityFilterCriteria[])alFilterCriteria.ToArray(typeof(IActivityFilterCriteria));

                // FirstInstanceRestriction.None is passed here, while the per-entity exports pass
                // All and GetActivityFieldValues passes FirstInSeries.
                ActivityList aList = ActFwk.Activities.GetTaskListItems(activitySortCriteria, activityFilterCriteria, dStart, dEnd,
                                                                                        FirstInstanceRestriction.None, false);

                // The field list is resolved only after the query has run. An unknown field name
                // therefore throws after the fetch and is returned as error text by the catch
                // below.
                string[] sFields = sFieldList.Split(',');
                DBFieldDescriptor[] DBFDs = new DBFieldDescriptor[sFields.GetLength(0)];
                for (int i = 0; i < sFields.GetLength(0); i++)
                {
                    if (sFields[i].ToUpper() != _fieldNameActivityID)
                        DBFDs[i] = ActFwk.Activities.GetFieldDescriptor(sFields[i]);
                }

                for (int i = 0; i < aList.Count; i++)
                {
                    sb.Append(_tab + _xmlTagActivity + _crlf);
                    for (int j = 0; j < sFields.GetLength(0); j++)
                    {
                        if (sFields[j].ToUpper() == _fieldNameActivityID)
                        {
                            sb.Append(_tab + _tab + _xmlTagActivityID + _openBrace);
                            sb.Append(aList[i].ActivityId.ToString().ToUpper());
                            sb.Append(_closeBrace + _xmlTagActivityIDClose + _crlf);
                        }
                        else
                        {
                            if (DBFDs[j].ACTFieldType == FieldDataType.DateTime)
                                sb.Append(_tab + _tab + _xmlLT + sFields[j] + _xmlGT + (DBFDs[j].GetValue(aList[i]) is DateTime dValue ? FixDateTime(dValue) : "") + _xmlLTClose + sFields[j] + _xmlGT + _crlf);
                            else
                                sb.Append(_tab + _tab + _xmlLT + sFields[j] + _xmlGT + System.Security.SecurityElement.Escape(Convert.ToString(DBFDs[j].GetValue(aList[i]))) + _xmlLTClose + sFields[j] + _xmlGT + _crlf);
                        }
                    }
                    sb.Append(_tab + _xmlTagActivityClose + _crlf);
                }
                return sb.ToString();
            }
            catch (Exception e)
            {
                return _errorMessagePrefix + e.ToString();
            }
        }

		/// <summary>
		/// Looks up one contact by GUID and returns the names of the groups that hold it as a
		/// static contact, sorted by name and joined with semicolons. For example, groups B, A and
		/// C give "A;B;C". A contact in no group gives an empty string.
		/// </summary>
		public string GetContactGroupList(string sContactID)
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}

			try 
			{
                StringBuilder sb = new StringBuilder(10000);

                Guid[] cID = new Guid[1];
                // A malformed GUID string makes the Guid constructor throw FormatException, which
                // the catch turns into "Error: " text.
                cID[0] = new Guid(sContactID);
                ContactFieldDescriptor firstName = (ContactFieldDescriptor)ActFwk.Contacts.GetContactFieldDescriptor(_tableFieldNameContactFirstName, true);
                Act.Shared.Collections.SortCriteria[] scCFirstName = { new Act.Shared.Collections.SortCriteria(firstName, ListSortDirection.Ascending) };

                // The first-name sort is only required by GetContactsByID. With a single ID the
                // list is expected to hold at most that one contact, and element 0 is used below.
                ContactList contList = ActFwk.Contacts.GetContactsByID(scCFirstName, cID);

                GroupFieldDescriptor groupName = (GroupFieldDescriptor)ActFwk.Groups.GetGroupFieldDescriptor(_tableFieldNameGroupName, true);
                Act.Shared.Collections.SortCriteria[] scGroupName = { new Act.Shared.Collections.SortCriteria(groupName, ListSortDirection.Ascending) };

                GroupList grpList = ActFwk.Groups.GetGroupsByStaticContact(contList[0], scGroupName);

                for (int i=0; i < grpList.Count; i++)
                {
                    // The separator is written before every name except the first, so there is no
                    // leading or trailing semicolon.
                    if (i > 0) 
                        sb.Append(_semicolon);
                    sb.Append(grpList[i].Name);
                }
                return sb.ToString();
            } 
			catch (Exception e) 
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Walks every contact and writes one contactactivity element per linked activity, holding
		/// the braced, upper-cased contact and activity IDs. This overload passes no sort or
		/// filter, so cleared activities are included. There is no try block, and exceptions reach
		/// the COM caller.
		/// </summary>
		public string GetContactActivityList()
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}

            ContactList contList;

            contList = ActFwk.Contacts.GetContacts(null);
			ActivityList actList;
			StringBuilder sb = new StringBuilder(10000);
			for (int i=0; i<contList.Count; i++)
			{
			    // FirstInstanceRestriction.All is passed, the same restriction
			    // GetContactActivityCount uses, so the number of elements here matches that count
			    // when both run against the same data.
			    actList = ActFwk.Activities.GetActivitiesForContact(contList[i], FirstInstanceRestriction.All);
				if (actList.Count > 0)
				{
					for (int j=0; j<actList.Count; j++)
					{
						sb.Append(_tab+_xmlTagContactActivity + _crlf);
						sb.Append(_tab+_tab+_xmlTagContactID+_openBrace);
						sb.Append(contList[i].ID.ToString().ToUpper());
						sb.Append(_closeBrace+_xmlTagContactIDClose+_crlf);
						sb.Append(_tab+_tab+_xmlTagActivityID+_openBrace);
						sb.Append(actList[j].ActivityId.ToString().ToUpper());
						sb.Append(_closeBrace+_xmlTagActivityIDClose+_crlf);
						sb.Append(_tab+_xmlTagContactActivityClose + _crlf);
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Writes one line per contact and activity pair in the form {CONTACTID},{ACTIVITYID}
		/// followed by CR LF. Cleared activities are excluded unless bIncludeCleared is true. There
		/// is no try block, so framework exceptions reach the caller.
		/// </summary>
		public string GetContactActivityListDelimited(bool bIncludeCleared, bool bIncludeDateRange, DateTime dStart, DateTime dEnd)
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}

                ContactList contList;
                contList = ActFwk.Contacts.GetContacts(null);
                ActivityList actList;
                StringBuilder sb = new StringBuilder(10000);

                ActivitySortCriteria activitySortCriteria = new ActivitySortCriteria(new ActivityFieldDescriptor(ActivityField.StartTime), ListSortDirection.Ascending);
                System.Collections.ArrayList alFilterCriteria = new System.Collections.ArrayList();

                ActivityComparisonFilterCriteria activityComparisonFilterCriteria = new ActivityComparisonFilterCriteria(new ActivityFieldDescriptor(ActivityField.IsCleared),
                                                                                        Act.Framework.ComparisonFilterCriteria.Operation.Equals, 0);
                if (!bIncludeCleared)
                    alFilterCriteria.Add(activityComparisonFilterCriteria);


                IActivityFilterCriteria[] activityFilterCriteria = (IActivityFilterCriteria[])alFilterCriteria.ToArray(typeof(IActivityFilterCriteria));

                for (int i = 0; i < contList.Count; i++)
                {
                    // The dates are used only when bIncludeDateRange is true. Otherwise the
                    // overload without dates is called, and dStart and dEnd are ignored.
                    if (bIncludeDateRange)
                    {
                        actList = ActFwk.Activities.GetActivitiesForContact(activitySortCriteria, activityFilterCriteria, contList[i],
                                                                                dStart, dEnd, FirstInstanceRestriction.All);
                    }
                    else
                    {
                        actList = ActFwk.Activities.GetActivitiesForContact(activitySortCriteria, activityFilterCriteria,
                                                                                                        contList[i], FirstInstanceRestriction.All);
                    }
                    if (actList.Count > 0)
                    {
                        for (int j = 0; j < actList.Count; j++)
                        {
                            sb.Append(_openBrace);
                            sb.Append(contList[i].ID.ToString().ToUpper());
                            sb.Append(_closeBrace + _comma + _openBrace);
                            sb.Append(actList[j].ActivityId.ToString().ToUpper());
                            sb.Append(_closeBrace + _crlf);
                        }
                    }

                }
                return sb.ToString();
		}

		/// <summary>
		/// Does the same as GetContactActivityListDelimited but for the one contact whose GUID is
		/// given. Cleared activities are always excluded and no date range is applied.
		/// </summary>
		public string GetContactActivityListSingleDelimited(string sContactID)
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}

			try 
			{
                ActivityList actList;
                Guid[] cIDs = new Guid[1];
                cIDs[0] = new Guid(sContactID);

                ContactFieldDescriptor firstName = (ContactFieldDescriptor)ActFwk.Contacts.GetContactFieldDescriptor(_tableFieldNameContactFirstName, true);
                Act.Shared.Collections.SortCriteria[] scsCFirstName = { new Act.Shared.Collections.SortCriteria(firstName, ListSortDirection.Ascending) };

                ContactList contList = ActFwk.Contacts.GetContactsByID(scsCFirstName, cIDs);

                StringBuilder sb = new StringBuilder(10000);
                for (int i = 0; i < contList.Count; i++)
                {
                    // The sort and the IsCleared = 0 filter are rebuilt on each pass. Since the
                    // list holds at most the one requested contact, this runs no more than once in
                    // practice.
                    ActivitySortCriteria activitySortCriteria = new ActivitySortCriteria(new ActivityFieldDescriptor(ActivityField.StartTime), ListSortDirection.Ascending);
                    System.Collections.ArrayList alFilterCriteria = new System.Collections.ArrayList();
                    ActivityComparisonFilterCriteria activityComparisonFilterCriteria = new ActivityComparisonFilterCriteria(new ActivityFieldDescriptor(ActivityField.IsCleared),
                                                                                            Act.Framework.ComparisonFilterCriteria.Operation.Equals, 0);
                    alFilterCriteria.Add(activityComparisonFilterCriteria);

                    IActivityFilterCriteria[] activityFilterCriteria = (IActivityFilterCriteria[])alFilterCriteria.ToArray(typeof(IActivityFilterCriteria));


                    actList = ActFwk.Activities.GetActivitiesForContact(activitySortCriteria, activityFilterCriteria,
                                                                                                        contList[i], FirstInstanceRestriction.All);
                    if (actList.Count > 0)
                    {
                        for (int j = 0; j < actList.Count; j++)
                        {
                            sb.Append(_openBrace);
                            sb.Append(contList[i].ID.ToString().ToUpper());
                            sb.Append(_closeBrace + _comma + _openBrace);
                            sb.Append(actList[j].ActivityId.ToString().ToUpper());
                            sb.Append(_closeBrace + _crlf);
                        }
                    }

                }
                return sb.ToString();
            } 
			catch (Exception e) 
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Returns the braced, upper-cased ID of each contact that has at least one activity
		/// passing the optional not-cleared filter, one ID per CR LF line. The contacts come from
		/// GetContacts(null).
		/// </summary>
		public string GetContactsWithActivities(bool bIncludeCleared)
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}

			try
			{
			    ContactList contactList = ActFwk.Contacts.GetContacts(null);
			    StringBuilder sb = new StringBuilder(10000);

			    ActivitySortCriteria activitySortCriteria = new ActivitySortCriteria(new ActivityFieldDescriptor(ActivityField.StartTime), ListSortDirection.Ascending);
                System.Collections.ArrayList alFilterCriteria = new System.Collections.ArrayList();
                ActivityComparisonFilterCriteria activityComparisonFilterCriteria = new ActivityComparisonFilterCriteria(new ActivityFieldDescriptor(ActivityField.IsCleared),
                                                                                        Act.Framework.ComparisonFilterCriteria.Operation.Equals, 0);
                if (!bIncludeCleared)
                    alFilterCriteria.Add(activityComparisonFilterCriteria);

                IActivityFilterCriteria[] activityFilterCriteria = (IActivityFilterCriteria[])alFilterCriteria.ToArray(typeof(IActivityFilterCriteria));

                for (int i=0; i<contactList.Count; i++)
			    {
			        // Only the count of the returned list is used here. The activities are not
			        // written to the output.
			        if (ActFwk.Activities.GetActivitiesForContact(activitySortCriteria, activityFilterCriteria, contactList[i],
			                                            FirstInstanceRestriction.All).Count > 0)

			        {
			            sb.Append(_openBrace + contactList[i].ID.ToString().ToUpper() + _closeBrace + _crlf);
			        }
			    }
			    return sb.ToString();
			}
			catch (Exception e)
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Sums the number of activities linked to each contact, using the same unfiltered call as
		/// GetContactActivityList. An activity linked to two contacts counts twice. There is no try
		/// block, and -1 signals only the not-connected case.
		/// </summary>
		public int GetContactActivityCount()
		{
			if(!bConnected)
			{
				return -1;
			}

			int iCount = 0;
            ContactList contList;
            contList = ActFwk.Contacts.GetContacts(null);
			ActivityList actList;
			for (int j=0; j<contList.Count; j++)
			{
                actList = ActFwk.Activities.GetActivitiesForContact(contList[j], FirstInstanceRestriction.All);

				iCount += actList.Count;
			}
			return iCount;
		}

		/// <summary>
		/// Writes one companycontact element per company and contact pair, with both IDs braced and
		/// upper-cased. Contacts within a company are ordered by first name. There is no try block,
		/// unlike the delimited and single-company variants.
		/// </summary>
		public string GetCompanyContactList()
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}

			StringBuilder sb = new StringBuilder(10000);
            ContactList contList;

            CompanyList comList = ActFwk.Companies.GetCompanies(null);

            ContactFieldDescriptor firstName = (ContactFieldDescriptor)ActFwk.Contacts.GetContactFieldDescriptor(_tableFieldNameContactFirstName, true);
            Act.Shared.Collections.SortCriteria[] scsCFirstName = { new Act.Shared.Collections.SortCriteria(firstName, ListSortDirection.Ascending) };

            for (int i = 0; i < comList.Count; i++)
            {
                // Each company returns its own contacts, so a contact linked to two companies
                // appears once under each.
                contList = comList[i].GetContacts(scsCFirstName);
                for (int j=0; j<contList.Count; j++)
                {
                    sb.Append(_tab + _xmlTagCompanyContact + _crlf);
                    sb.Append(_tab + _tab + _xmlTagCompanyID + _openBrace + comList[i].ID.ToString().ToUpper() + _closeBrace + _xmlTagCompanyIDClose + _crlf);
                    sb.Append(_tab + _tab + _xmlTagContactID + _openBrace + contList[j].ID.ToString().ToUpper() + _closeBrace + _xmlTagContactIDClose + _crlf);
                    sb.Append(_tab + _xmlTagCompanyContactClose + _crlf);
                }
            }
			return sb.ToString();
		}

		/// <summary>
		/// Produces the same company and contact pairs as GetCompanyContactList, as
		/// {COMPANYID},{CONTACTID} lines ending in CR LF. Exceptions are returned as "Error: "
		/// text.
		/// </summary>
		public string GetCompanyContactListDelimited()
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}
			try 
			{
                StringBuilder sb = new StringBuilder(10000);
                ContactList contList;

                CompanyList comList = ActFwk.Companies.GetCompanies(null);

                ContactFieldDescriptor firstName = (ContactFieldDescriptor)ActFwk.Contacts.GetContactFieldDescriptor(_tableFieldNameContactFirstName, true);
                Act.Shared.Collections.SortCriteria[] scsCFirstName = { new Act.Shared.Collections.SortCriteria(firstName, ListSortDirection.Ascending) };

                for (int i = 0; i < comList.Count; i++)
                {
                    contList = comList[i].GetContacts(scsCFirstName);
                    for (int j = 0; j < contList.Count; j++)
                    {
                        sb.Append(_openBrace + comList[i].ID.ToString().ToUpper() + _closeBrace + _comma + _openBrace +
                                        contList[j].ID.ToString().ToUpper() + _closeBrace + _crlf);
                    }
                }
			return sb.ToString();

			} 
			catch (Exception e) 
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Looks up one company by GUID and writes its contacts, sorted by first name, as
		/// companycontact elements. A malformed GUID throws in the Guid constructor and comes back
		/// as error text.
		/// </summary>
		public string GetCompanyContactListSingle(string sCompanyID)
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}

			try
			{
                StringBuilder sb = new StringBuilder(10000);
                ContactList contList;
                CompanyList compList;

                Guid[] companyIDs = new Guid[1];
                companyIDs[0] = new Guid(sCompanyID);

                CompanyFieldDescriptor CompName = (CompanyFieldDescriptor)ActFwk.Companies.GetCompanyFieldDescriptor(_tableFieldNameCompanyName, true);
                Act.Shared.Collections.SortCriteria[] scsCompName = { new Act.Shared.Collections.SortCriteria(CompName, ListSortDirection.Ascending) };

                // The company-name sort is only required by GetCompaniesByID. Element 0 is taken
                // as the requested company.
                compList = ActFwk.Companies.GetCompaniesByID(scsCompName, companyIDs);

                ContactFieldDescriptor firstName = (ContactFieldDescriptor)ActFwk.Contacts.GetContactFieldDescriptor(_tableFieldNameContactFirstName, true);
                Act.Shared.Collections.SortCriteria[] scsCFirstName = { new Act.Shared.Collections.SortCriteria(firstName, ListSortDirection.Ascending) };

                contList = compList[0].GetContacts(scsCFirstName);
                for (int i=0; i<contList.Count; i++)
                {
                    sb.Append(_tab + _xmlTagCompanyContact + _crlf);
                    sb.Append(_tab + _tab + _xmlTagCompanyID + _openBrace + compList[0].ID.ToString().ToUpper() + _closeBrace + _xmlTagCompanyIDClose + _crlf);
                    sb.Append(_tab + _tab + _xmlTagContactID + _openBrace + contList[i].ID.ToString().ToUpper() + _closeBrace + _xmlTagContactIDClose + _crlf);
                    sb.Append(_tab + _xmlTagCompanyContactClose + _crlf);
                }
                return sb.ToString();
            } 
			catch (Exception e) 
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Single-company form of the delimited output: one {COMPANYID},{CONTACTID} line per
		/// contact, in first-name order.
		/// </summary>
		public string GetCompanyContactListSingleDelimited(string sCompanyID)
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}

			try
			{
                StringBuilder sb = new StringBuilder(10000);
                ContactList contList;
                CompanyList compList;

                Guid[] companyIDs = new Guid[1];
                companyIDs[0] = new Guid(sCompanyID);

                CompanyFieldDescriptor CompName = (CompanyFieldDescriptor)ActFwk.Companies.GetCompanyFieldDescriptor(_tableFieldNameCompanyName, true);
                Act.Shared.Collections.SortCriteria[] scsCompName = { new Act.Shared.Collections.SortCriteria(CompName, ListSortDirection.Ascending) };

                compList = ActFwk.Companies.GetCompaniesByID(scsCompName, companyIDs);

                ContactFieldDescriptor firstName = (ContactFieldDescriptor)ActFwk.Contacts.GetContactFieldDescriptor(_tableFieldNameContactFirstName, true);
                Act.Shared.Collections.SortCriteria[] scsCFirstName = { new Act.Shared.Collections.SortCriteria(firstName, ListSortDirection.Ascending) };

                contList = compList[0].GetContacts(scsCFirstName);
                for (int i = 0; i < contList.Count; i++)
                {
                    sb.Append(_openBrace + compList[0].ID.ToString().ToUpper() + _closeBrace + _comma + _openBrace +
                                        contList[i].ID.ToString().ToUpper() + _closeBrace + _crlf);
                }
                return sb.ToString();
            } 
			catch (Exception e) 
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Writes one groupcontact element per group and contact pair across the groups returned by
		/// GetGroups(null), with contacts sorted by first name. A contact in several groups appears
		/// once per group.
		/// </summary>
		public string GetGroupContactList()
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}

			try 
			{
                System.Text.StringBuilder sb = new StringBuilder(10000);
                ContactList contList;

                GroupList gList = ActFwk.Groups.GetGroups(null);
                ContactFieldDescriptor firstName = (ContactFieldDescriptor)ActFwk.Contacts.GetContactFieldDescriptor(_tableFieldNameContactFirstName, true);
                Act.Shared.Collections.SortCriteria[] scCFirstName = { new Act.Shared.Collections.SortCriteria(firstName, ListSortDirection.Ascending) };

                for (int i = 0; i < gList.Count; i++)
                {
                    // GetContacts is called on the group object with the first-name sort, so the
                    // order within each group follows first names.
                    contList = gList[i].GetContacts(scCFirstName);

                    for (int j = 0; j < contList.Count; j++)
                    {
                        sb.Append(_tab+_xmlTagGroupContact + _crlf);
                        sb.Append(_tab + _tab + _xmlTagGroupID + _openBrace + gList[i].ID.ToString().ToUpper() + _closeBrace + _xmlTagGroupIDClose + _crlf);
                        sb.Append(_tab + _tab + _xmlTagContactID + _openBrace + contList[j].ID.ToString().ToUpper() + _closeBrace + _xmlTagContactIDClose + _crlf);
                        sb.Append(_tab + _xmlTagGroupContactClose + _crlf);
                    }
                }
                return sb.ToString();
            } 
			catch (Exception e) 
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Delimited form of GetGroupContactList: one {GROUPID},{CONTACTID} line per membership,
		/// ending in CR LF.
		/// </summary>
		public string GetGroupContactListDelimited()
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}

			try 
			{
                System.Text.StringBuilder sb = new StringBuilder(10000);
                ContactList contList;

                GroupList gList = ActFwk.Groups.GetGroups(null);
                ContactFieldDescriptor firstName = (ContactFieldDescriptor)ActFwk.Contacts.GetContactFieldDescriptor(_tableFieldNameContactFirstName, true);
                Act.Shared.Collections.SortCriteria[] scCFirstName = { new Act.Shared.Collections.SortCriteria(firstName, ListSortDirection.Ascending) };

                for (int i = 0; i < gList.Count; i++)
                {
                    contList = gList[i].GetContacts(scCFirstName);

                    for (int j = 0; j < contList.Count; j++)
                    {
                        sb.Append(_openBrace + gList[i].ID.ToString().ToUpper() + _closeBrace + _comma + _openBrace + 
										contList[j].ID.ToString().ToUpper() + _closeBrace + _crlf);
                    }
                }
                return sb.ToString();
            } 
			catch (Exception e) 
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Looks up one group by GUID and writes its contacts as groupcontact elements. A malformed
		/// GUID string comes back as "Error: " text through the catch.
		/// </summary>
		public string GetGroupContactListSingle(string sGroupID)
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}

			try
			{
                StringBuilder sb = new StringBuilder(10000);
                ContactList contList;
                GroupList gList;

                Guid[] groupIDs = new Guid[1];
                groupIDs[0] = new Guid(sGroupID);

                // The group-name descriptor is used only to sort the single-ID lookup.
                GroupFieldDescriptor groupName = (GroupFieldDescriptor)ActFwk.Groups.GetGroupFieldDescriptor(_tableFieldNameGroupName, true);
                Act.Shared.Collections.SortCriteria[] scsGroupName = { new Act.Shared.Collections.SortCriteria(groupName, ListSortDirection.Ascending) };
                gList = ActFwk.Groups.GetGroupsByID(scsGroupName, groupIDs);

                ContactFieldDescriptor firstName = (ContactFieldDescriptor)ActFwk.Contacts.GetContactFieldDescriptor(_tableFieldNameContactFirstName, true);
                Act.Shared.Collections.SortCriteria[] scsCFirstName = { new Act.Shared.Collections.SortCriteria(firstName, ListSortDirection.Ascending) };
                // Element 0 of the ID lookup is taken as the requested group, and its contacts are
                // read in first-name order.
                contList = gList[0].GetContacts(scsCFirstName);

                for (int i=0; i<contList.Count; i++)
                {
                    sb.Append(_tab + _xmlTagGroupContact + _crlf);
                    sb.Append(_tab + _tab + _xmlTagGroupID + _openBrace + gList[0].ID.ToString().ToUpper() + _closeBrace + _xmlTagGroupIDClose + _crlf);
                    sb.Append(_tab + _tab + _xmlTagContactID + _openBrace + contList[i].ID.ToString().ToUpper() + _closeBrace + _xmlTagContactIDClose + _crlf);
                    sb.Append(_tab + _xmlTagGroupContactClose + _crlf);
                }

                return sb.ToString();
            } 
			catch (Exception e) 
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Single-group form of the delimited output: one {GROUPID},{CONTACTID} line per contact of
		/// the requested group.
		/// </summary>
		public string GetGroupContactListSingleDelimited(string sGroupID)
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}
			try 
			{
                StringBuilder sb = new StringBuilder(10000);
                ContactList contList;
                GroupList gList;

                Guid[] groupIDs = new Guid[1];
                groupIDs[0] = new Guid(sGroupID);

                GroupFieldDescriptor groupName = (GroupFieldDescriptor)ActFwk.Groups.GetGroupFieldDescriptor(_tableFieldNameGroupName, true);
                Act.Shared.Collections.SortCriteria[] scsGroupName = { new Act.Shared.Collections.SortCriteria(groupName, ListSortDirection.Ascending) };
                gList = ActFwk.Groups.GetGroupsByID(scsGroupName, groupIDs);

                ContactFieldDescriptor firstName = (ContactFieldDescriptor)ActFwk.Contacts.GetContactFieldDescriptor(_tableFieldNameContactFirstName, true);
                Act.Shared.Collections.SortCriteria[] scsCFirstName = { new Act.Shared.Collections.SortCriteria(firstName, ListSortDirection.Ascending) };
                contList = gList[0].GetContacts(scsCFirstName);

                for (int i = 0; i < contList.Count; i++)
                {
                    sb.Append(_openBrace + gList[0].ID.ToString().ToUpper() + _closeBrace + _comma + _openBrace +
									contList[i].ID.ToString().ToUpper() + _closeBrace + _crlf);
                }
                return sb.ToString();
            } 
			catch (Exception e) 
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Lists the accessors of one contact. Each accessor gets an element holding the contact
		/// ID, the accessor type and the accessor name. The contact ID is repeated in every element
		/// so that rows can be joined without extra context.
		/// </summary>
		public string GetContactAccessors(string sContactID)
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}

			try 
			{
                Guid[] guids = new Guid[1];
    			guids[0] = new Guid(sContactID);

                // GetAccessors takes an array of contact IDs, and only one is passed. Every
                // returned accessor is therefore reported under guids[0].
                Accessor[] accessors = ActFwk.Contacts.GetAccessors(guids); 

                //GetAccessors returns an empty dataset if there are not 
                // accessors for contact specified
                StringBuilder sb = new StringBuilder(10000);
                for (int k=0; k<accessors.Length; k++)
                {
                        sb.Append(_tab + _xmlTagContactAccessor + _crlf);
                        sb.Append(_tab + _tab + _xmlTagContactID + _openBrace + guids[0].ToString().ToUpper() + _closeBrace + _xmlTagContactIDClose + _crlf);
                        // AccessorType is written through ToString(), so the element holds the
                        // type's text form and not a number.
                        sb.Append(_tab + _tab + _xmlTagAccessorType + accessors[k].AccessorType.ToString() + _xmlTagAccessorTypeClose + _crlf);
                        sb.Append(_tab + _tab + _xmlTagAccessorName + accessors[k].Name + _xmlTagAccessorNameClose + _crlf);
                        sb.Append(_tab + _xmlTagContactAccessorClose + _crlf);
                }
                return sb.ToString();
            }
            catch (Exception e)
            {
                return _errorMessagePrefix + e.ToString();
            }
        }

		/// <summary>
		/// Writes the value of one activity field for each task-list item, wrapped in a VFPData
		/// root without the XML header. Each value sits in an activityvalue element whose inner tag
		/// is the field name as given. DateTime values go through FixDateTime, and all other values
		/// are converted and escaped.
		/// </summary>
		public string GetActivityFieldValues(string sField)
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}
        
			try
			{
                StringBuilder sb = new StringBuilder(100000);
                System.Collections.ArrayList alFilterCriteria = new System.Collections.ArrayList();
                ActivitySortCriteria activitySortCriteria = new ActivitySortCriteria(new ActivityFieldDescriptor(ActivityField.StartTime), ListSortDirection.Ascending);
                // Keeps only items whose HistoryType compares not equal to "0". This criterion is
                // always applied, whatever the caller asks for.
                ActivityComparisonFilterCriteria activityComparisonFilterCriteria = new ActivityComparisonFilterCriteria(new ActivityFieldDescriptor(ActivityField.HistoryType),
                                                                                        Act.Framework.ComparisonFilterCriteria.Operation.NotEquals, "0");
                alFilterCriteria.Add(activityComparisonFilterCriteria);

                IActivityFilterCriteria[] activityFilterCriteria = (IActivityFilterCriteria[])alFilterCriteria.ToArray(typeof(IActivityFilterCriteria));

                // The full DateTime range removes any date limit.
                // FirstInstanceRestriction.FirstInSeries is passed here, unlike the other
                // task-list call, which passes None.
                ActivityList activityList = ActFwk.Activities.GetTaskListItems(activitySortCriteria, activityFilterCriteria, DateTime.MinValue, DateTime.MaxValue,
                                                                                                                                        FirstInstanceRestriction.FirstInSeries, false);

                // The descriptor is resolved once for all items. The per-item branch below tests
                // its field type on every pass, but the result is the same for every item.
                DBFieldDescriptor fieldDescriptor = ActFwk.Activities.GetFieldDescriptor(sField);
                sb.Append(_xmlTagVFPData + _crlf);
                for (int i = 0; i < activityList.Count; i++)
                {
                    sb.Append(_tab + _xmlTagActivityValue + _crlf);
                    if (fieldDescriptor.ACTFieldType == FieldDataType.DateTime)
                        sb.Append(_tab + _tab + _xmlLT + sField + _xmlGT + (fieldDescriptor.GetValue(activityList[i]) is DateTime dValue ? FixDateTime(dValue) : "") + _xmlLTClose + sField + _xmlGT + _crlf);
                    else
                        sb.Append(_tab + _tab + _xmlLT + sField + _xmlGT + System.Security.SecurityElement.Escape(Convert.ToString(fieldDescriptor.GetValue(activityList[i]))) + _xmlLTClose + sField + _xmlGT + _crlf);
                    sb.Append(_tab + _xmlTagActivityValueClose + _crlf);
                }
                sb.Append(_xmlTagVFPDataClose);
                return sb.ToString();
            }
			catch (Exception e)
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Writes one historytype element per history type the framework returns. Each holds the
		/// activity type ID, the history type ID, the activity type name and the history type name,
		/// all written through ToString().
		/// </summary>
		public string GetHistoryRecordTypes()
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}

            try
            {
                HistoryType[] historyType = ActFwk.Histories.GetHistoryTypes();
                StringBuilder sb = new StringBuilder(10000);
                for (int i = 0; i < historyType.Length; i++)
                {
                    sb.Append(_tab + _xmlTagHistoryType + _crlf);
                    sb.Append(_tab + _tab + _xmlTagActivityTypeID + historyType[i].ActivityTypeID.ToString() + _xmlTagActivityTypeIDClose + _crlf);
                    sb.Append(_tab + _tab + _xmlTagHistoryTypeID + historyType[i].HistoryTypeId.ToString() + _xmlTagHistoryTypeIDClose + _crlf);
                    sb.Append(_tab + _tab + _xmlTagActivityType + historyType[i].ActivityTypeName.ToString() + _xmlTagActivityTypeClose + _crlf);
                    sb.Append(_tab + _tab + _xmlTagName + historyType[i].Name.ToString() + _xmlTagNameClose + _crlf);
                    sb.Append(_tab + _xmlTagHistoryTypeClose + _crlf);
                }
                return sb.ToString();
            }
            catch (Exception e)
            {
                return _errorMessagePrefix + e.ToString();
            }
        }

		/// <summary>
		/// Creates a group named sGroupName with the given description, optionally as a child of an
		/// existing group named sParentGroup. Names are matched against each existing group's
		/// ToString() with case-sensitive string equality. For example, asking for "Sales" under
		/// "Regions" when "Sales" already exists returns the already-exists error. When "Sales" is
		/// new but "Regions" is missing, it returns the parent error. In both cases nothing is
		/// created.
		/// </summary>
		public string CreateGroup(string sGroupName, string sGroupDesc, bool bSubGroup, string sParentGroup)
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}

			try 
			{
                bool bGroupNameCheck = false;
                bool bParentGroupNameCheck = false;
                GroupList gList = ActFwk.Groups.GetGroups(null);
                Group group = null;
                Group parentGroup = null;
                if (gList.Count != 0)
                {
                    for (int i = 0; i < gList.Count; i++)
                    {
                        // The loop does not stop at a match. If several groups produce the same
                        // text, the last one wins, and any match is enough to refuse the name.
                        if (gList[i].ToString() == sGroupName)
                        {
                            group = gList[i];
                            bGroupNameCheck = true;
                        }
                    }
                }
                if (bGroupNameCheck == true)
                    return _errorGroupNameAlreadyExists;
                else
                {
                    if (bSubGroup == true)
                    {
                        if (gList.Count != 0)
                        {
                            for (int i = 0; i < gList.Count; i++)
                            {
                                // The parent is searched for only when a subgroup is requested. As
                                // with the name check, the last matching group becomes the parent.
                                if (gList[i].ToString() == sParentGroup)
                                {
                                    parentGroup = gList[i];
                                    bParentGroupNameCheck = true;
                                }
                            }
                        }
                    }
                }
                // The parent-missing error applies only to subgroups. A top-level request goes
                // straight to creation with parentGroup left null and never used.
                if (bSubGroup == true && bParentGroupNameCheck == false)
                    return _errorParentGroupDoesNotExist;
                else
                {
                    // The group variable found during the name check is replaced here by the new
                    // group.
                    group = ActFwk.Groups.CreateGroup();
                    group.Name = sGroupName;
                    // The description is written through a framework-level descriptor for
                    // TBL_GROUP.DESCRIPTION and not through a property on Group.
                    ActFwk.GetFieldDescriptor(_tableFieldNameGroupDescription, true).SetValue(group, sGroupDesc);
                    if (bSubGroup == true)
                    {
                        group.SetParent(parentGroup);
                    }
                    // Name, description and parent are all set before the single Update call that
                    // saves the new group.
                    group.Update();
                    return _successMessage;
                }              
            } 
			catch (Exception e) 
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Finds a group by its ToString() text and removes all of its static contacts. A name that
		/// matches no group returns the does-not-exist error and changes nothing.
		/// </summary>
		public string ClearGroupContacts(string sGroupName)
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}

            try
            {
                bool bGroupNameCheck = false;
                GroupList gList = ActFwk.Groups.GetGroups(null);
                Group group = null;

                if (gList.Count != 0)
                {
                    for (int i = 0; i < gList.Count; i++)
                    {
                        // As in CreateGroup, the last matching group is the one that gets cleared.
                        if (gList[i].ToString() == sGroupName)
                        {
                            group = gList[i];
                            bGroupNameCheck = true;
                        }
                    }
                }
                if (bGroupNameCheck == false)
                    return _errorGroupDoesNotExist;
                else
                {
                    // Clearing changes only the in-memory group object. Update is what saves the
                    // empty static-contact list.
                    group.ClearStaticContacts();
                    group.Update();
                    return _successMessage;
                }
            }
            catch (Exception e)
            {
                return _errorMessagePrefix + e.ToString();
            }
        }

        //The entire ContactIDGuidList needs to be in a string seperated by commas
		public string AddContactsToGroup(string sContactIDList, string sGroupName)
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}

			// Finds the group by name, parses the comma-separated GUIDs, loads those contacts and
			// appends them as static contacts. Success text is followed by two diagnostic lines:
			// the number of pieces after splitting and the list exactly as received.
			try {
                StringBuilder returnSb = new StringBuilder(10000);
                bool bGroupNameCheck = false;
                ContactList cList;
                GroupList gList = ActFwk.Groups.GetGroups(null);
                Group group = null;

                if (gList.Count != 0)
                {
                    for (int i = 0; i < gList.Count; i++)
                    {
                        if (gList[i].ToString() == sGroupName)
                        {
                            group = gList[i];
                            bGroupNameCheck = true;
                        }
                    }
                }
                if (bGroupNameCheck == false)
                    return _errorGroupDoesNotExist;
                else
                {
                    ContactFieldDescriptor firstName = (ContactFieldDescriptor)ActFwk.Contacts.GetContactFieldDescriptor(_tableFieldNameContactFirstName, true);
                    Act.Shared.Collections.SortCriteria[] scsCFirstName = { new Act.Shared.Collections.SortCriteria(firstName, ListSortDirection.Ascending) };

                    // No trimming or empty-piece removal is done. "a,b," yields three pieces, and
                    // the empty third piece makes the Guid constructor throw. The whole call then
                    // returns error text before the group is touched.
                    string[] sContactIDs = sContactIDList.Split(',');
                    returnSb.Append(_crlf + _contactIDCountAfterSplitPrefix + sContactIDs.GetLength(0).ToString());
                    // All IDs are parsed before any lookup, so a single bad ID stops the call with
                    // no partial change to the group.
                    Guid[] contactGuids = new Guid[sContactIDs.GetLength(0)];
                    for (int i = 0; i < sContactIDs.GetLength(0); i++)
                    {
                        contactGuids[i] = new Guid(sContactIDs[i]);
                    }
                    cList = ActFwk.Contacts.GetContactsByID(scsCFirstName, contactGuids);

                    // The contacts are appended, not set, so existing static members stay in the
                    // group. Update then saves the change.
                    group.AppendStaticContacts(cList);
                    group.Update();
                    returnSb.Append(_crlf + _receivedContactIDListPrefix + sContactIDList);
                    // With three IDs the result is "Success", then a CR LF line with the count 3,
                    // then a CR LF line repeating the received list.
                    return _successMessage + returnSb.ToString();
                }
            }
            catch (Exception e)
            {
                return _errorMessagePrefix + e.ToString();
            }
        }

		/// <summary>
		/// Returns one database property selected by a case-insensitive item name. An unknown name
		/// returns the invalid-item error. A null name throws on ToUpper inside the try and comes
		/// back as error text.
		/// </summary>
		public string GetDatabaseInfo(string sItem)
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}
        
			try
			{
                switch (sItem.ToUpper())
                {
                    case _databaseInfoItemActualSize:
                        double databaseActualSize = ActFwk.ActDatabase.DatabaseActualSize;
                        // The size is formatted with the current culture's number format and given
                        // a space and "MB". For example, 12.5 becomes "12.5 MB", though the
                        // decimal separator depends on the culture.
                        return databaseActualSize.ToString() + _space + _MBSuffix;
                    case _databaseInfoItemPath:
                        return ActFwk.ActDatabase.DatabasePath;
                    case _databaseInfoItemEngine:
                        return ActFwk.ActDatabase.Engine;
                    case _databaseInfoItemMachine:
                        return ActFwk.ActDatabase.Machine;
                    case _databaseInfoItemSchemaVersion:
                        return ActFwk.ActDatabase.SchemaVersion;
                    default:
                        return _errorInvalidItemNamePrefix + sItem;
                }
            }
            catch (Exception e)
            {
                return _errorMessagePrefix + e.ToString();
            }
        }

		/// <summary>
		/// Looks up one contact by GUID and, if the lookup yields one, records the file as a
		/// history attached to that contact through AddDocumentToEntities. The contact list goes in
		/// the first argument, and the group and company lists are null.
		/// </summary>
		public string AddDocumentToContact( string sDocumentFile, string sContactGuid )
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}
			try
			{
                ContactFieldDescriptor firstName = (ContactFieldDescriptor)ActFwk.Contacts.GetContactFieldDescriptor(_tableFieldNameContactFirstName, true);
                Act.Shared.Collections.SortCriteria[] scsFirstName = { new Act.Shared.Collections.SortCriteria(firstName, ListSortDirection.Ascending) };

                Guid[] GuidContacts = { new Guid(sContactGuid) };

                ContactList contactList = ActFwk.Contacts.GetContactsByID(scsFirstName, GuidContacts);

                // A missing contact is detected by testing element 0 for null, and it gets its own
                // error text instead of the shared prefix plus exception text.
                if (contactList[0] == null)
                    return "Error: Contact not found.";
                
                else
			        return AddDocumentToEntities(contactList, null, null, sDocumentFile);
			} 
			catch (Exception e) 
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Company counterpart of AddDocumentToContact: the company list goes in the third argument
		/// of AddDocumentToEntities, and the other two are null.
		/// </summary>
		public string AddDocumentToCompany( string sDocumentFile, string sCompanyGuid)
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}
			try 
			{
                CompanyFieldDescriptor CompName = (CompanyFieldDescriptor)ActFwk.Companies.GetCompanyFieldDescriptor(_tableFieldNameCompanyName, true);
                Act.Shared.Collections.SortCriteria[] scsCompName = { new Act.Shared.Collections.SortCriteria(CompName, ListSortDirection.Ascending) };

                Guid[] GuidList = { new Guid(sCompanyGuid) };

                CompanyList comList = ActFwk.Companies.GetCompaniesByID(scsCompName, GuidList);

                if (comList[0] == null)
                    return "Error: Company not found.";

                else
                    return AddDocumentToEntities(null, null, comList, sDocumentFile);
            } 
			catch (Exception e) 
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Group counterpart of AddDocumentToContact: the group list goes in the second argument of
		/// AddDocumentToEntities, and the other two are null.
		/// </summary>
		public string AddDocumentToGroup( string sDocumentFile, string sGroupGuid)
		{
			if(!bConnected)
			{
				return _errorNotConnected;
			}
			try 
			{
                GroupFieldDescriptor name = (GroupFieldDescriptor)ActFwk.Groups.GetGroupFieldDescriptor(_tableFieldNameGroupName, true);
                Act.Shared.Collections.SortCriteria[] scsName = { new Act.Shared.Collections.SortCriteria(name, ListSortDirection.Ascending) };

                Guid[] GuidGroups = { new Guid(sGroupGuid) };

                GroupList groupList = ActFwk.Groups.GetGroupsByID(scsName, GuidGroups);

                if (groupList[0] == null)
                    return "Error: Group not found.";

                else
                    return AddDocumentToEntities(null, groupList, null, sDocumentFile);
            } 
			catch (Exception e) 
			{
				return _errorMessagePrefix + e.ToString();
            }
        }

		/// <summary>
		/// Creates an attachment for the file and one history record that links it to whichever of
		/// the three lists is not null, then saves it. It has its own catch, so a failure here
		/// comes back to the public caller as "Error: " text and the caller's catch never sees an
		/// exception. It does not check bConnected and relies on its callers for that.
		/// </summary>
		private string AddDocumentToEntities(ContactList cList, GroupList gList, CompanyList compList, string sDocumentFile)
		{ 
			try 
			{    
                // The file path is passed for both of CreateAttachment's string arguments, with
                // AttachmentMate.Recommended and false.
                Attachment fileAttachment = ActFwk.SupplementalFileManager.CreateAttachment(AttachmentMate.Recommended, 
                                                                    sDocumentFile, sDocumentFile, false);

                // The history type is built from a fixed SystemHistoryType value, and every
                // document history created here gets that same type.
                HistoryType docLinkType = new HistoryType((SystemHistoryType)(-1));
                // Guid.Empty, the current time for both time arguments and the file path for both
                // text arguments are passed together with the three entity lists and the
                // attachment.
                History hCreated = ActFwk.Histories.CreateHistory(cList, gList, compList, Guid.Empty, docLinkType, false, DateTime.Now,
                                                                        DateTime.Now, sDocumentFile, sDocumentFile, fileAttachment);
                // The history exists only in memory until Update saves it. Success is reported
                // only after Update returns.
                hCreated.Update();
                return _successMessage;
            } 
			catch (Exception e) 
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		#endregion

		#region	private methods

		/// <summary>
		/// Builds year-month-dayThour:minute:second from the numeric parts with no zero padding.
		/// For example, month 3, day 7, hour 9, minute 5 and second 4 give "…-3-7T9:5:4". The hour
		/// is the 0–23 value of the DateTime, and no time-zone information is added.
		/// </summary>
		private string FixDateTime (DateTime dT)
		{
			return dT.Year.ToString() + "-" +dT.Month.ToString()+ "-" + dT.Day.ToString() + "T" +
							dT.Hour.ToString() + ":" + dT.Minute.ToString() + ":" + dT.Second.ToString();
		}
		/// <summary>
		/// Converts text laid out as day/month/year followed by a time and an AM or PM marker into
		/// year-month-dayT and a 24-hour time. The date is cut by fixed positions: characters 6–9
		/// give the year, 3–4 the month and 0–1 the day. Input must therefore have two-digit day
		/// and month and a four-digit year, or Substring reads the wrong characters or throws.
		/// </summary>
		private string FixDateTime (string cInString)
		{
			string cReturnVal;

			string sDatePart = cInString.Substring(6,4) + "-" + cInString.Substring(3,2) + "-" + cInString.Substring(0,2);
			// The time and the marker are taken as space-separated pieces through
			// VFPStrings.GetWordNum. The hour, minute and second are later taken from the time
			// piece with a colon separator.
			string sTimePart = LANRANIAUtil.VFPStrings.GetWordNum(cInString,2,' ');
			string sAMPMPart = LANRANIAUtil.VFPStrings.GetWordNum(cInString,3,' ');

			// int.Parse throws on a non-numeric hour. There is no catch here, so the exception
			// passes to whoever called this overload.
			int iHourPart = int.Parse(LANRANIAUtil.VFPStrings.GetWordNum(sTimePart,1,':'));

			// Only the exact text "AM" selects this branch. Any other marker, including "am" or an
			// empty piece, is treated as PM.
			if (sAMPMPart == "AM")
			{
				if (iHourPart == 12)
				{
					// 12 AM becomes hour "00", and the minute and second pieces are kept as they
					// are. Any other AM hour is copied unchanged, so "9:05:04" stays "9:05:04".
					cReturnVal = sDatePart + "T" + "00" + ":" + LANRANIAUtil.VFPStrings.GetWordNum(sTimePart,2,':') + 
						":" + LANRANIAUtil.VFPStrings.GetWordNum(sTimePart,3,':');
				}
				else
				{
					cReturnVal = sDatePart + "T" + sTimePart;
				}
			}
			else
			{
				if (iHourPart == 12)
				{
					// 12 PM keeps its time unchanged as noon.
					cReturnVal = sDatePart + "T" + sTimePart;
				}
				else
				{
					// Other PM hours get 12 added. For example, "9:05:04" PM becomes "21:05:04",
					// with the minute and second pieces copied as given.
					cReturnVal = sDatePart + "T" + (iHourPart + 12).ToString() + ":" + LANRANIAUtil.VFPStrings.GetWordNum(sTimePart,2,':') + 
						":" + LANRANIAUtil.VFPStrings.GetWordNum(sTimePart,3,':');
				}
			}

			return cReturnVal;
		}

		#endregion

	}
}
