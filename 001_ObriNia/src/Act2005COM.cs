/*
 * Exposes an Act! database to COM callers through one ActFramework object. A caller first calls
 * LogOn or LogOnBoolean, which sets bConnected, and every other public method except LogOff checks
 * that flag before using ActFwk. Results come back as strings rather than objects: XML documents
 * or bare XML fragments built in a StringBuilder, CRLF-separated lines of braced upper-case GUID
 * pairs, a semicolon list, or a plain "Success". Methods with a try/catch turn failures into text
 * starting with "Error: ", while the few without one let framework exceptions reach the COM
 * caller. The activity fetchers share one pattern: split a comma-separated field list, resolve a
 * descriptor per name except for ID pseudo-fields, query activities sorted by start time, and
 * write one child element per requested field in request order.
 */
using System;
using Act.Framework;
using Act.Framework.Activities;
using Act.Framework.ComponentModel;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.MutableEntities;
using Act.Framework.Histories;
using Act.Framework.SupplementalFiles;
using Act.Framework.Database;
using Act.Shared.Collections;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections;
using System.ComponentModel;

namespace ObriNia
{		
	/// <summary>
	/// COM interface to an Act! database via the current version of the Act.Framework dll data access assemblies.
	/// </summary>
	[ClassInterface( ClassInterfaceType.AutoDual )] 
	[ProgId("TelronexQuery.Act2005COM")]
	public class Act2005COM
	{
		/// <summary>
		/// Output is indented with tabs and uses CRLF line endings, both here and in the many
		/// literals written inline by the fetchers, so the two must change together to keep the
		/// output consistent.
		/// </summary>
		private const string _crlf = "\r\n";
		private const string _tab = "\t";
		private const string _openBrace = "{";
		private const string _closeBrace = "}";
		private const string _comma = ",";
		private const string _semicolon = ";";
		private const string _space = " ";
		private const string _MBSuffix = "MB";
		private const string _shortApplicationName = "Reporting4Act!";
		private const string _longApplicationName = "Reporting4Act! - Powered by Telronex Query";
		/// <summary>
		/// Returned alone by LogOn and the group and document write methods; AddContactsToGroup
		/// returns it with notes appended, so callers should test for it as a prefix.
		/// </summary>
		private const string _successMessage = "Success";

		/// <summary>
		/// Every error string this class returns starts with the same "Error: " text, whether it
		/// comes from these constants, an inline literal or a caught exception, so a COM caller can
		/// tell failure from data by that prefix alone.
		/// </summary>
		private const string _errorMessagePrefix = "Error: ";
		private const string _errorNotConnected = "Error: Not connected to Act! database.";
		private const string _errorInvalidTableNamePrefix = "Error: invalid table name: ";
		private const string _errorContactListEmptyForIDPrefix = "Error: Contact list is empty for ID: ";
		private const string _errorGroupNameAlreadyExists = "Error: Group Name already exists.";
		private const string _errorGroupDoesNotExist = "Error: Group does not exist.";
		private const string _errorParentGroupDoesNotExist = "Error: Parent group does not exist.";
		private const string _errorInvalidItemNamePrefix = "Error: Invalid item name: ";
		/// <summary>
		/// These two prefixes make up the diagnostic notes that AddContactsToGroup appends after
		/// its success message.
		/// </summary>
		private const string _contactIDCountAfterSplitPrefix = "Notes: Contact ID count after Split(','): ";
		private const string _receivedContactIDListPrefix = "Received Contact ID List: ";
		// Table constants:
		private const string _tableNameActivity = "ACTIVITY";
		private const string _tableNameCompany = "COMPANY";
		private const string _tableNameContact = "CONTACT";
		private const string _tableNameGroup = "GROUP";
		private const string _tableNameHistory = "HISTORY";
		private const string _tableNameNote = "NOTE";
		private const string _tableNameOpportunity = "OPPORTUNITY";
		// Field name constants:
		private const string _fieldNameActivityID = "ACTIVITYID";
		private const string _fieldNameCompanyID = "COMPANYID";
		private const string _fieldNameGroupID = "GROUPID";
		/// <summary>
		/// Used by GetAllActivityData to fetch the start-time descriptor by name; the other
		/// fetchers build the same descriptor from ActivityField.StartTime instead.
		/// </summary>
		private const string _fieldNameStartTime = "STARTTIME";
		/// <summary>
		/// Table-qualified names are passed with a true flag to the field-descriptor lookups; the
		/// first-name, group-name and company-name ones only feed sort criteria, while the
		/// description one is used to set a new group's description.
		/// </summary>
		private const string _tableFieldNameContactFirstName = "TBL_CONTACT.FIRSTNAME";
		private const string _tableFieldNameGroupName = "TBL_GROUP.NAME";
		private const string _tableFieldNameCompanyName = "TBL_COMPANY.NAME";
		private const string _tableFieldNameGroupDescription = "TBL_GROUP.DESCRIPTION";
		// GetDatabaseInfo() constants:
		private const string _databaseInfoItemActualSize = "DATABASEACTUALSIZE";
		private const string _databaseInfoItemPath = "DATABASEPATH";
		private const string _databaseInfoItemEngine = "ENGINE";
		private const string _databaseInfoItemMachine = "MACHINE";
		private const string _databaseInfoItemSchemaVersion = "SCHEMAVERSION";
	
		private const string _guidZero = "00000000-0000-0000-0000-000000000000";

		// xml constants:
		private const string _xmlLT = "<";
		private const string _xmlLTClose = "</";
		private const string _xmlGT = ">";
		/// <summary>
		/// Only GetTableFieldInfo, GetMultiSelectFieldList and GetPicklistFieldInfo write this
		/// header; GetActivityFieldValues writes only the VFPData root, and the other fetchers
		/// return bare fragments with neither.
		/// </summary>
		private const string _xmlHeaderTag = "<?xml version = \"1.0\" encoding=\"Windows-1252\" standalone=\"yes\"?>";
		private const string _xmlTagVFPData = "<VFPData>";
		private const string _xmlTagVFPDataClose = "</VFPData>";
		/// <summary>
		/// Each tag has an open and a close constant, but several fetchers write the same tags as
		/// inline literals, so changing a tag here does not change it there.
		/// </summary>
		private const string _xmlTagAccessorName = "<accessorname>";
		private const string _xmlTagAccessorNameClose = "</accessorname>";
		private const string _xmlTagAccessorType = "<accessortype>";
		private const string _xmlTagAccessorTypeClose = "</accessortype>";
		private const string _xmlTagActivity = "<activity>";
		private const string _xmlTagActivityClose = "</activity>";
		private const string _xmlTagActivityID = "<activityid>";
		private const string _xmlTagActivityIDClose = "</activityid>";
		private const string _xmlTagActivityType = "<activitytype>";
		private const string _xmlTagActivityTypeClose = "</activitytype>";
		private const string _xmlTagActivityTypeID= "<activitytypeid>";
		private const string _xmlTagActivityTypeIDClose = "</activitytypeid>";
		private const string _xmlTagActivityValue = "<activityvalue>";
		private const string _xmlTagActivityValueClose = "</activityvalue>";
		private const string _xmlTagActType = "<acttype>";
		private const string _xmlTagActTypeClose = "</acttype>";
		private const string _xmlTagAttributeCount = "<attributecount>";
		private const string _xmlTagAttributeCountClose = "</attributecount>";
		private const string _xmlTagColumnName = "<columnname>";
		private const string _xmlTagColumnNameClose = "</columnname>";
		private const string _xmlTagCompanyContact = "<companycontact>";
		private const string _xmlTagCompanyContactClose = "</companycontact>";
		private const string _xmlTagCompanyID = "<COMPANYID>";
		private const string _xmlTagCompanyIDClose = "</COMPANYID>";
		private const string _xmlTagContactAccessor = "<contactAccessor>";
		private const string _xmlTagContactAccessorClose = "</contactAccessor>";
		private const string _xmlTagContactActivity = "<contactactivity>";
		private const string _xmlTagContactActivityClose = "</contactactivity>";
		private const string _xmlTagContactID = "<CONTACTID>";
		private const string _xmlTagContactIDClose = "</CONTACTID>";
		private const string _xmlTagDisplayName = "<displayname>";
		private const string _xmlTagDisplayNameClose = "</displayname>";
		private const string _xmlTagField = "<field>";
		private const string _xmlTagFieldClose = "</field>";
		private const string _xmlTagGroupContact = "<groupcontact>";
		private const string _xmlTagGroupContactClose = "</groupcontact>";
		private const string _xmlTagGroupID = "<GROUPID>";
		private const string _xmlTagGroupIDClose = "</GROUPID>";
		private const string _xmlTagHistoryType = "<historytype>";
		private const string _xmlTagHistoryTypeClose = "</historytype>";
		private const string _xmlTagHistoryTypeID = "<historytypeid>";
		private const string _xmlTagHistoryTypeIDClose = "</historytypeid>";
		private const string _xmlTagMultiSelect = "<multiselect>";
		private const string _xmlTagMultiSelectClose = "</multiselect>";
		private const string _xmlTagName = "<name>";
		private const string _xmlTagNameClose = "</name>";
		private const string _xmlTagPickListID = "<picklistid>";
		private const string _xmlTagPickListIDClose = "</picklistid>";
		private const string _xmlTagPickListShowDesc = "<picklistshowdesc>";
		private const string _xmlTagPickListShowDescClose = "</picklistshowdesc>";
		private const string _xmlTagPickListType = "<picklisttype>";
		private const string _xmlTagPickListTypeClose = "</picklisttype>";
		private const string _xmlTagTableName = "<tablename>";
		private const string _xmlTagTableNameClose = "</tablename>";

		/// <summary>
		/// Set true only after ActFwk.LogOn returns without throwing and set false by LogOff; it is
		/// the only guard the query methods use, and a failed LogOn leaves it as it was.
		/// </summary>
		private bool bConnected;
		
		/// <summary>
		/// Act! Framework instance for this database.
		/// </summary>
		ActFramework ActFwk = new ActFramework();
		
		#region LOGIN LOGOUT
		/// <summary>
		/// Log on to Act! full database via the Act.Framework data-access layer.
		/// </summary>
		public string LogOn(string sPADFilePath, string sActUserName, string sUserPassword)
		{
			// Any exception from the framework log-on is reported as "Error: " plus only the
			// exception message, not the full exception text that most other methods return.
			try
			{
				ActFwk.LogOn( sPADFilePath, sActUserName, sUserPassword);
				// Set only after LogOn has returned, so a throwing log-on never marks the instance
				// as connected.
				bConnected = true;
				return _successMessage;
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.Message;			
			}
		}

		/// <summary>
		/// Log on to Act! full database via the Act.Framework data-access layer.
		/// </summary>
		public bool LogOnBoolean(string sPADFilePath, string sActUserName, string sUserPassword)
		{
			// Same log-on as LogOn, but the exception is discarded and the caller only sees false.
			try
			{
				ActFwk.LogOn( sPADFilePath, sActUserName, sUserPassword);
				bConnected = true;
				return true;
			}
			catch
			{
				return false;			
			}
		}

		/// <summary>
		/// Log off of Act! database via the Act.Framework data-access layer.
		/// </summary>
		public bool LogOff()
		{
			// Not wrapped in try/catch: if the framework log-off throws, the exception reaches the
			// COM caller and bConnected keeps its old value because the next line is never
			// reached.
			ActFwk.LogOff();
			bConnected = false;
			return true;
		}
		#endregion
		
		#region INFO
		/// <summary>
		/// Returns XML property information for the specified Act! table.
		/// </summary>
		/// <param name="sTableName">File</param>
		public string GetTableFieldInfo(string sTableName)
		{
			// Every public query begins with this check, so calls made before a successful log-on
			// return an error string without touching the framework.
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{	
				Act.Framework.ComponentModel.DBFieldDescriptor[] fieldArray;
				// The name is upper-cased before matching, so "contact" selects the contact
				// descriptors; a null name throws inside the try and comes back as error text.
				switch ( sTableName.ToUpper() )
				{
					case _tableNameActivity:
						fieldArray = ActFwk.Activities.GetFieldDescriptors();
						break;
					case _tableNameCompany:
						fieldArray = ActFwk.Companies.GetCompanyFieldDescriptors();
						break;
					case _tableNameContact:
						fieldArray = ActFwk.Contacts.GetContactFieldDescriptors();
						break;
					case _tableNameGroup:
						fieldArray = ActFwk.Groups.GetGroupFieldDescriptors();
						break;
					case _tableNameHistory:
						fieldArray = ActFwk.Histories.GetFieldDescriptors();
						break;
					case _tableNameNote:
						fieldArray = ActFwk.Notes.GetFieldDescriptors();
						break;
					case _tableNameOpportunity:
						fieldArray = ActFwk.Opportunities.GetFieldDescriptors();
						break;
					// Any name outside the seven tables is echoed back in the error message
					// exactly as the caller sent it.
					default:
						return _errorInvalidTableNamePrefix + sTableName;
				}

				// Builds one field element per descriptor, holding its name, table, column,
				// display name, Act! type and the count of its attributes, all inside the VFPData
				// root.
				StringBuilder sb = new StringBuilder( 10000 );
				sb.Append( _xmlHeaderTag + _crlf + _xmlTagVFPData + _crlf );
				for ( int j = 0; j < fieldArray.GetLength( 0 ); j++ )
				{
					sb.Append( _xmlTagField + _crlf +
						_xmlTagName + fieldArray[ j ].Name + _xmlTagNameClose + _crlf +
						_xmlTagTableName + fieldArray[ j ].TableName + _xmlTagTableNameClose + _crlf +
						_xmlTagColumnName + fieldArray[ j ].ColumnName + _xmlTagColumnNameClose + _crlf +
						_xmlTagDisplayName + fieldArray[ j ].DisplayName + _xmlTagDisplayNameClose + _crlf +
						_xmlTagActType + fieldArray[ j ].ACTFieldType + _xmlTagActTypeClose + _crlf +
						_xmlTagAttributeCount + fieldArray[ j ].Attributes.Count.ToString() + _xmlTagAttributeCountClose );
					sb.Append( _xmlTagFieldClose + _crlf );
				}
				sb.Append( _xmlTagVFPDataClose );
				return sb.ToString();
			}
			catch ( Exception e )
			{
				// Returns the full exception text, including the stack trace, after the prefix;
				// most methods below do the same.
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Returns the list of all fields that are multi-select.
		/// </summary>
		public string GetMultiSelectFieldList()
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{	
				// Scans the fields of four record types only: activity, company, group and
				// contact; history, note and opportunity fields are not searched here.
				Act.Framework.Database.FieldDescriptorCollection[] fieldArray =
				{
					ActFwk.Fields.GetFields( RecordType.Activity ),
					ActFwk.Fields.GetFields( RecordType.Company ),
					ActFwk.Fields.GetFields( RecordType.Group ),
					ActFwk.Fields.GetFields( RecordType.Contact )
				};
				StringBuilder sb = new StringBuilder( 10000 );
				sb.Append( _xmlHeaderTag + _crlf + _xmlTagVFPData + _crlf );
				for ( int j = 0; j < fieldArray.Length; j++ )
				{
					// For every field the attribute collection is walked, so a field is written
					// once for each matching attribute it carries.
					foreach ( Act.Framework.Database.FieldDescriptor d in fieldArray[ j ] )
					{
						foreach ( Act.Framework.Database.FieldDescriptorAttribute f in d.Attributes )
						{
							// The cast to PickListAttribute relies on this FieldProperty check;
							// only attributes that pass it are cast, and IsMultiSelect then
							// decides whether the field is written.
							if ( f.FieldProperty == FieldProperty.PicklistMultiple )
							{
								Act.Framework.Database.PickListAttribute p = ( Act.Framework.Database.PickListAttribute) f;
								if ( p.IsMultiSelect )
								{
									sb.Append( _xmlTagField + _crlf +
										_xmlTagName + d.Name + _xmlTagNameClose + _crlf +
										_xmlTagTableName + d.TableName + _xmlTagTableNameClose + _crlf +
										_xmlTagColumnName + d.ColumnName + _xmlTagColumnNameClose );
									sb.Append( _crlf + _xmlTagFieldClose + _crlf );
								}
							}
						}
					}
				}
				sb.Append( _xmlTagVFPDataClose );
				return sb.ToString();
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Returns string containing the name/tablename/columnname/picklistid/picklisttype/picklistshowdesc/multiselect information for all picklist fields.
		/// </summary>
		public string GetPicklistFieldInfo()
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{	
				// Walks the same four record types and attributes as GetMultiSelectFieldList, but
				// writes picklist fields whatever their IsMultiSelect value and reports that value
				// as a child element.
				Act.Framework.Database.FieldDescriptorCollection[] fieldArray =
				{
					ActFwk.Fields.GetFields( RecordType.Activity ),
					ActFwk.Fields.GetFields( RecordType.Company ),
					ActFwk.Fields.GetFields( RecordType.Group ),
					ActFwk.Fields.GetFields( RecordType.Contact )
				};
				StringBuilder sb = new StringBuilder( 10000 );
				sb.Append( _xmlHeaderTag + _crlf + _xmlTagVFPData + _crlf );
				for ( int j = 0; j < fieldArray.Length; j++ )
				{
					foreach ( Act.Framework.Database.FieldDescriptor d in fieldArray[ j ] )
					{
						foreach ( Act.Framework.Database.FieldDescriptorAttribute f in d.Attributes )
						{
							if ( f.FieldProperty == FieldProperty.PicklistMultiple )
							{
								Act.Framework.Database.PickListAttribute p = ( Act.Framework.Database.PickListAttribute) f;
								{
									if ( p.PickListID.ToString() != _guidZero )
									{
										sb.Append( _xmlTagField + _crlf +
											_xmlTagName + d.Name + _xmlTagNameClose + _crlf +
											_xmlTagTableName + d.TableName + _xmlTagTableNameClose + _crlf +
											_xmlTagColumnName + d.ColumnName + _xmlTagColumnNameClose + _crlf +
											_xmlTagPickListID + p.PickListID.ToString() + _xmlTagPickListIDClose + _crlf +
											_xmlTagPickListType + p.PickListType.ToString() + _xmlTagPickListTypeClose + _crlf +
											_xmlTagPickListShowDesc + p.ShowDescription.ToString() + _xmlTagPickListShowDescClose + _crlf +
											_xmlTagMultiSelect + p.IsMultiSelect.ToString() + _xmlTagMultiSelectClose + _crlf );
										sb.Append( _xmlTagFieldClose + _crlf );
									}
								}
							}
						}
					}
				}
				sb.Append( _xmlTagVFPDataClose );
				return sb.ToString();
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}
		}
		#endregion

		#region DATA FETCHERS
		/// <summary>
		/// Writes one activity element per activity of each company, optionally leaving out cleared
		/// ones; each element holds one child per requested field, named as the caller spelled it,
		/// and the result has no root element or header.
		/// </summary>
		public string GetCompanyActivityData( string sFieldList, bool bIncludeCleared )
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{
				// All companies are fetched first; the loop below runs one activity query per
				// company.
				Act.Framework.Companies.CompanyList cList = ActFwk.Companies.GetCompanies( null );
				StringBuilder sb = new StringBuilder( 100000 );
				Act.Framework.ComponentModel.DBFieldDescriptor[] fieldDescriptors;

				// Get the array of fields:
				string[] FieldArray = sFieldList.Split( ',' );

                // Set-up the array of property descriptors parallel to the array of field names:
                fieldDescriptors = new Act.Framework.ComponentModel.DBFieldDescriptor[FieldArray.GetLength( 0 )];
                // fieldDescriptors runs parallel to FieldArray. Entries for the ID pseudo-fields
                // stay null and must never be read. The switch below handles those IDs first,
                // which guarantees that.
                for ( int i = 0; i < FieldArray.GetLength( 0 ); i++ )
                {
                        // The ID test upper-cases the name, matching the switch below, so
                        // "activityid" or "companyid" in any casing skips descriptor lookup.
                        if ( FieldArray[ i ].ToUpper() != _fieldNameCompanyID &&
                                FieldArray[ i ].ToUpper() != _fieldNameActivityID )
                        {
                            fieldDescriptors[ i ] = ActFwk.Activities.GetFieldDescriptor( FieldArray[ i ] );
                        }
                }

				// Activities are sorted by start time ascending; filters are gathered in an
				// ArrayList and then copied to the typed array the framework query takes, which is
				// empty when cleared activities are included.
				ActivityFieldDescriptor fd = new ActivityFieldDescriptor( ActivityField.StartTime );
				ActivitySortCriteria sort = new ActivitySortCriteria( fd, System.ComponentModel.ListSortDirection.Ascending );
				ArrayList alFilters = new ArrayList();
				ActivityFieldDescriptor fClear = new ActivityFieldDescriptor( ActivityField.Cleared );
				// Compares the Cleared field with 0, keeping only uncleared activities, and is
				// added only when bIncludeCleared is false.
				ActivityComparisonFilterCriteria cfc = new ActivityComparisonFilterCriteria( fClear, ComparisonFilterCriteria.Operation.Equals, 0 );
				if ( !bIncludeCleared ) { alFilters.Add( cfc ); }
				IActivityFilterCriteria[] ifilters = (IActivityFilterCriteria[]) alFilters.ToArray( typeof( IActivityFilterCriteria ) );

                // The same fixed, wide start and end bounds are passed for every company, so the
                // query is not narrowed by date.
                DateTime dStart = new DateTime(1950, 1, 1, 0, 0, 0, 0);
                DateTime dEnd = new DateTime(2050, 1, 1, 0, 0, 0, 0);

                for (int i = 0; i < cList.Count; i++)
				{
					// One framework query per company, with AllInstances and a false final flag;
					// the run time grows with the number of companies.
					ActivityList actList = ActFwk.Activities.GetActivitiesForCompany( sort, ifilters, 
						cList[ i ], dStart, dEnd, FirstInstanceRestriction.AllInstances, false );
					// A company with no activities writes nothing, so it does not appear in the
					// output at all.
					if ( actList.Count > 0 )
					{
						for ( int j = 0; j < actList.Count; j++ )
						{
							sb.Append( _tab + _xmlTagActivity + _crlf );
							// Fields are written in the order requested; a name given twice is
							// written twice.
							for ( int k = 0; k < FieldArray.GetLength( 0 ); k++ )
							{
								switch ( FieldArray[ k ].ToUpper() )
								{
									case _fieldNameActivityID:
										// IDs are written as the upper-cased GUID text between
										// braces, the same form the delimited outputs below use.
										sb.Append( "\t\t<activityid>{" );
										sb.Append( actList[ j ].ActivityId.ToString().ToUpper() );
										sb.Append( "}</activityid>\r\n" );
										break;
									case _fieldNameCompanyID:
										sb.Append( "\t\t<COMPANYID>{" );
										// COMPANYID comes from the outer company, not from the
										// activity, so an activity returned for several companies
										// appears once under each of them.
										sb.Append( cList[ i ].ID.ToString().ToUpper() );
										sb.Append( "}</COMPANYID>\r\n" );
										break;
									default:
										// Date fields go through FixDateTime. A null value in a
										// date field is written as an empty element.
										if ( fieldDescriptors[ k ].ACTFieldType == Act.Framework.Database.FieldDataType.DateTime )
										{
											sb.Append( "\t\t" + _xmlLT + FieldArray[ k ] + _xmlGT +
												( fieldDescriptors[ k ].GetValue( actList[ j ]) is System.DateTime dValue ? FixDateTime( dValue ) : "" ) +
												_xmlLTClose + FieldArray[ k ] + _xmlGT + "\r\n" );
										}
										else
										{
											// A null value is written as an empty element. Values
											// are XML-escaped, so '<' or '&' in data stays
											// well-formed.
											sb.Append( "\t\t" + _xmlLT + FieldArray[ k ] + _xmlGT +
												System.Security.SecurityElement.Escape( Convert.ToString( fieldDescriptors[ k ].GetValue( actList[ j ]) ) ) +
												_xmlLTClose + FieldArray[ k ] + _xmlGT + "\r\n" );
										}
										break;
								}
							}
							sb.Append( _tab + _xmlTagActivityClose + _crlf );
						}
					}
				}
				// With no matching activities the result is an empty string, not an error.
				return sb.ToString();
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Same output as GetCompanyActivityData, but it loops over groups and writes GROUPID
		/// instead of COMPANYID; a COMPANYID name here is looked up as an ordinary activity field.
		/// </summary>
		public string GetGroupActivityData( string sFieldList, bool bIncludeCleared )
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{
				Act.Framework.Groups.GroupList gList = ActFwk.Groups.GetGroups( null );
				StringBuilder sb = new StringBuilder( 100000 );
				Act.Framework.ComponentModel.DBFieldDescriptor[] fieldDescriptors;

				// Get the array of fields:
				string[] FieldArray = sFieldList.Split( ',' );
                
                // Set-up the array of property descriptors parallel to the array of field names:
                fieldDescriptors = new Act.Framework.ComponentModel.DBFieldDescriptor[FieldArray.GetLength( 0 )];
                // GROUPID and ACTIVITYID are skipped in the same way as in the company version, so
                // their descriptor entries stay null and the switch below handles them first.
                for ( int i = 0; i < FieldArray.GetLength( 0 ); i++ )
                {
                        if ( FieldArray[ i ].ToUpper() != _fieldNameGroupID &&
                                FieldArray[ i ].ToUpper() != _fieldNameActivityID )
                        {
                            fieldDescriptors[ i ] = ActFwk.Activities.GetFieldDescriptor( FieldArray[ i ] );
                        }
                }

				ActivityFieldDescriptor fd = new ActivityFieldDescriptor( ActivityField.StartTime );
				ActivitySortCriteria sort = new ActivitySortCriteria( fd, System.ComponentModel.ListSortDirection.Ascending );
				ArrayList alFilters = new ArrayList();
				ActivityFieldDescriptor fClear = new ActivityFieldDescriptor( ActivityField.Cleared );
				ActivityComparisonFilterCriteria cfc = new ActivityComparisonFilterCriteria( fClear, ComparisonFilterCriteria.Operation.Equals, 0 );
				if ( !bIncludeCleared ) { alFilters.Add( cfc ); }
				IActivityFilterCriteria[] ifilters = (IActivityFilterCriteria[] ) alFilters.ToArray( typeof( IActivityFilterCriteria ) );

                DateTime dStart = new DateTime(1950, 1, 1, 0, 0, 0, 0);
                DateTime dEnd = new DateTime(2050, 1, 1, 0, 0, 0, 0);

                for (int i = 0; i < gList.Count; i++)
				{
					// Each group gets its own query with the same sort, filters and window; an
					// activity in several groups is written once per group.
					ActivityList actList = ActFwk.Activities.GetActivitiesForGroups( sort, ifilters, 
						gList[ i ], dStart, dEnd, FirstInstanceRestriction.AllInstances, false );
					if ( actList.Count > 0 )
					{
						for ( int j = 0; j < actList.Count; j++ )
						{
							sb.Append( _tab + _xmlTagActivity + _crlf );
							for ( int k = 0; k < FieldArray.GetLength( 0 ); k++ )
							{
								switch ( FieldArray[ k ].ToUpper() )
								{
									case _fieldNameActivityID:
										sb.Append( "\t\t<activityid>{" );
										sb.Append( actList[ j ].ActivityId.ToString().ToUpper() );
										sb.Append( "}</activityid>\r\n" );
										break;
									case _fieldNameGroupID:
										sb.Append( "\t\t<GROUPID>{" );
										sb.Append( gList[ i ].ID.ToString().ToUpper() );
										sb.Append( "}</GROUPID>\r\n" );
										break;
									default:
										// A date value is written through FixDateTime, and a
										// non-DateTime value here, null included, becomes an empty
										// element.
										if ( fieldDescriptors[ k ].ACTFieldType == Act.Framework.Database.FieldDataType.DateTime )
										{
											sb.Append( "\t\t" + _xmlLT + FieldArray[ k ] + _xmlGT +
												( fieldDescriptors[ k ].GetValue( actList[ j ]) is System.DateTime dValue ? FixDateTime( dValue ) : "" ) +
												_xmlLTClose + FieldArray[ k ] + _xmlGT + "\r\n" );
										}
										else
										{
											// Other values are converted to text and XML-escaped
											// before writing.
											sb.Append( "\t\t" + _xmlLT + FieldArray[ k ] + _xmlGT +
												System.Security.SecurityElement.Escape( Convert.ToString( fieldDescriptors[ k ].GetValue( actList[ j ]) ) ) +
												_xmlLTClose + FieldArray[ k ] + _xmlGT + "\r\n" );
										}
										break;
								}
							}
							sb.Append( _tab + _xmlTagActivityClose + _crlf );
						}
					}
				}
				return sb.ToString();
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// This method has no try/catch, so unlike most others an unknown field
		/// raises an exception to the COM caller.
		/// </summary>
		public string GetAllActivityData( string sFieldList, DateTime dStart, DateTime dEnd )
		{
			// Unlike the other fetchers, this one takes its date window from the caller and always
			// includes cleared activities, since no cleared filter is added.
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			StringBuilder sb = new StringBuilder( 100000 );
			Act.Framework.Activities.ActivityList actList;
			// The start-time descriptor is fetched by name and cast; a failed lookup or cast
			// throws to the COM caller because this method has no catch.
			ActivityFieldDescriptor fd = (ActivityFieldDescriptor) ActFwk.Activities.GetFieldDescriptor( _fieldNameStartTime );
			ActivitySortCriteria sort = new ActivitySortCriteria( fd, System.ComponentModel.ListSortDirection.Ascending);
			DateTime dMinCompare = new DateTime( 1950, 1, 1, 0, 0, 0, 0 );
			DateTime dMaxCompare = new DateTime( 2050, 1, 1, 0, 0, 0, 0 );
			// The filter uses the same fixed, wide bounds as the company and group fetchers; the
			// caller's dStart and dEnd go to GetActivityList separately.
			IActivityFilterCriteria[] ifilters = { new ActivityDateFilterCriteria( fd, dMinCompare, dMaxCompare ) };
			actList = ActFwk.Activities.GetActivityList( sort, ifilters, dStart, dEnd );
			
			// Get the array of fields:
			string[] FieldArray = sFieldList.Split( ',' );
			Act.Framework.ComponentModel.DBFieldDescriptor[] fieldDescriptors;

            // Set-up the array of property descriptors parallel to the array of field names:
            fieldDescriptors = new Act.Framework.ComponentModel.DBFieldDescriptor[FieldArray.GetLength( 0 )];
            // Only ACTIVITYID is treated as a pseudo-field here; COMPANYID and GROUPID names would
            // be resolved as ordinary activity fields.
            for ( int i = 0; i < FieldArray.GetLength( 0 ); i++ )
            {
                        if ( FieldArray[ i ].ToUpper() != _fieldNameActivityID )
                        {
                            fieldDescriptors[ i ] = ActFwk.Activities.GetFieldDescriptor( FieldArray[ i ] );
                        }
            }

			for ( int i = 0; i < actList.Count; i++ )
			{
				sb.Append( _tab + _xmlTagActivity + _crlf );
				for ( int k = 0; k < FieldArray.GetLength( 0 ); k++ )
				{
					// ACTIVITYID is tested before the descriptor is read, which keeps the null
					// descriptor entry for that name from ever being used.
					if ( FieldArray[ k ].ToUpper() == _fieldNameActivityID )
					{
						sb.Append( "\t\t<activityid>{" );
						sb.Append( actList[ i ].ActivityId.ToString().ToUpper() );
						sb.Append( "}</activityid>\r\n" );
					}
					else if ( fieldDescriptors[ k ].ACTFieldType == Act.Framework.Database.FieldDataType.DateTime )
					{
						// Dates go through FixDateTime; a value that is not a DateTime is written
						// as an empty element.
						sb.Append( "\t\t" + _xmlLT + FieldArray[ k ] + _xmlGT +
							( fieldDescriptors[ k ].GetValue( actList[ i ]) is System.DateTime dValue ? FixDateTime( dValue ) : "" ) +
							_xmlLTClose + FieldArray[ k ] + _xmlGT + "\r\n" );
					}
					else
					{
						sb.Append( "\t\t" + _xmlLT + FieldArray[ k ] + _xmlGT +
							System.Security.SecurityElement.Escape( Convert.ToString( fieldDescriptors[ k ].GetValue( actList[ i ]) ) ) +
							_xmlLTClose + FieldArray[ k ] + _xmlGT + "\r\n" );
					}
				}
				sb.Append( _tab + _xmlTagActivityClose + _crlf );
			}
			return sb.ToString();
		}

		/// <summary>
		/// Returns the collection of Activity "tasks" meeting the criteria, as an xml string.
		/// </summary>
		/// <param name="sFieldList">Comma-delimited list of fields requested.</param>
		/// <param name="bIncludeCleared">1 to include cleared activities, 0 to include only uncleared (active) activities.</param>
		public string GetActivityTaskList( string sFieldList, bool bIncludeCleared, DateTime dStart, DateTime dEnd )
		{
			// Returns task-list items in the caller's window as bare activity elements, with the
			// same field handling as GetAllActivityData but wrapped in a catch.
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{
				StringBuilder sb = new StringBuilder( 100000 );
				ArrayList alFilters = new ArrayList();
				ActivityFieldDescriptor fStart = new ActivityFieldDescriptor( ActivityField.StartTime );
				ActivityFieldDescriptor fClear = new ActivityFieldDescriptor( ActivityField.Cleared );
				ActivitySortCriteria sort = new ActivitySortCriteria( fStart, System.ComponentModel.ListSortDirection.Ascending );
				// The caller's window is applied twice: as a start-time filter here and as the
				// date arguments of GetTaskListItems.
				ActivityDateFilterCriteria df = new ActivityDateFilterCriteria( fStart, dStart, dEnd );
				alFilters.Add( df );
				ActivityComparisonFilterCriteria cfc = new ActivityComparisonFilterCriteria( fClear, ComparisonFilterCriteria.Operation.Equals, 0 );
				if ( !bIncludeCleared ) { alFilters.Add( cfc ); }
				IActivityFilterCriteria[] ifilters = (IActivityFilterCriteria[] ) alFilters.ToArray( typeof( IActivityFilterCriteria ) );

				// Task-list items are requested with FirstInstanceRestriction.None and a false
				// flag, unlike the AllInstances used by the per-company and per-group fetchers.
				ActivityList actList = ActFwk.Activities.GetTaskListItems( sort, ifilters, dStart, dEnd, 
					FirstInstanceRestriction.None, false );
			
				// Get the array of fields:
				string[] FieldArray = sFieldList.Split( ',' );
				Act.Framework.ComponentModel.DBFieldDescriptor[] fieldDescriptors;

                // Set-up the array of property descriptors parallel to the array of field names:
                fieldDescriptors = new Act.Framework.ComponentModel.DBFieldDescriptor[FieldArray.GetLength( 0 )];
                // Descriptors are resolved after the query has run, so an unknown field name fails
                // only after the framework has fetched the items; the catch turns that into error
                // text.
                for ( int j = 0; j < FieldArray.GetLength( 0 ); j++ )
                {
                        if ( FieldArray[ j ].ToUpper() != _fieldNameActivityID )
                        {
                            fieldDescriptors[ j ] = ActFwk.Activities.GetFieldDescriptor( FieldArray[ j ] );
                        }
                }

				for ( int i = 0; i < actList.Count; i++ )
				{
					sb.Append( _tab + _xmlTagActivity + _crlf );
					for ( int k = 0; k < FieldArray.GetLength( 0 ); k++ )
					{
						// ACTIVITYID is checked first so its null descriptor entry is never read.
						if ( FieldArray[ k ].ToUpper() == _fieldNameActivityID )
						{
							sb.Append( "\t\t<activityid>{" );
							sb.Append( actList[ i ].ActivityId.ToString().ToUpper() );
							sb.Append( "}</activityid>\r\n" );
						}
						else if ( fieldDescriptors[ k ].ACTFieldType == Act.Framework.Database.FieldDataType.DateTime )
						{
							sb.Append( "\t\t" + _xmlLT + FieldArray[ k ] + _xmlGT +
								( fieldDescriptors[ k ].GetValue( actList[ i ]) is System.DateTime dValue ? FixDateTime( dValue ) : "" ) +
								_xmlLTClose + FieldArray[ k ] + _xmlGT + "\r\n" );
						}
						else
						{
							sb.Append( "\t\t" + _xmlLT + FieldArray[ k ] + _xmlGT +
								System.Security.SecurityElement.Escape( Convert.ToString( fieldDescriptors[ k ].GetValue( actList[ i ]) ) ) +
								_xmlLTClose + FieldArray[ k ] + _xmlGT + "\r\n" );
						}
					}
					sb.Append( _tab + _xmlTagActivityClose + _crlf );
				}
				return sb.ToString();
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		#endregion
		#region CONTACTS
		/// <summary>
		/// Returns the names of the groups holding the given contact as one semicolon-separated
		/// string, ordered by group name; a contact in no group gives an empty string.
		/// </summary>
		public string GetContactGroupList( string sContactID )
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{
				// First get the contact named by the guid sent in:
				StringBuilder sb = new StringBuilder( 10000 );
				// The Guid constructor throws on text that is not a GUID, in any of its accepted
				// forms such as with or without braces; the catch returns that as error text.
				System.Guid[] guidList = { new System.Guid( sContactID ) };
				Act.Framework.Contacts.ContactFieldDescriptor ContactFirstNameField = ActFwk.Contacts.GetContactFieldDescriptor( 
					_tableFieldNameContactFirstName, true );
				// Sort criteria are required by GetContactsByID; with a single ID they only order
				// a one-item result.
				SortCriteria[] contactSortCriteria = { new SortCriteria( ContactFirstNameField, 
					System.ComponentModel.ListSortDirection.Ascending) };
				Act.Framework.Contacts.ContactList contactListCGL = 
					ActFwk.Contacts.GetContactsByID( contactSortCriteria, guidList );
					
				// Then get the list of groups that the contact is in:
				Act.Framework.Groups.GroupFieldDescriptor GroupNameField = ActFwk.Groups.GetGroupFieldDescriptor( _tableFieldNameGroupName, true );
				SortCriteria[] groupSortCriteria = { new SortCriteria( GroupNameField, 
					System.ComponentModel.ListSortDirection.Ascending) };
				// Only the first contact of the lookup result is used to find the groups.
				Act.Framework.Groups.GroupList groupListCGL = 
					ActFwk.Groups.GetGroupsByStaticContact( contactListCGL[ 0 ], groupSortCriteria );

				// Create a semicolon-delimited string holding the list of group names:
				for ( int i = 0; i < groupListCGL.Count; i++)
				{
					// The separator goes before every name but the first, so groups A and B give
					// "A;B", with no leading or trailing semicolon.
					if ( i > 0 ) { sb.Append( ";" ); }
					sb.Append( groupListCGL[ i ].Name );
				}
				
				return sb.ToString();
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Writes one contactactivity element per activity of every contact, with no filter, so
		/// cleared activities are included; it has no try/catch, so framework errors reach the
		/// caller.
		/// </summary>
		public string GetContactActivityList()
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			Act.Framework.Contacts.ContactList contactList = ActFwk.Contacts.GetContacts( null);
			Act.Framework.Activities.ActivityList actList;
			StringBuilder sb = new StringBuilder( 10000 );

			// One activity query per contact; a contact with no activities adds nothing to the
			// output.
			for ( int j = 0; j < contactList.Count; j++)
			{
				actList = ActFwk.Activities.GetActivitiesForContact( contactList[ j ], 
					FirstInstanceRestriction.AllInstances);
				if ( actList.Count > 0 )
				{
					for ( int i = 0; i < actList.Count ; i++)
					{
						sb.Append( _tab + _xmlTagContactActivity + _crlf );
						sb.Append( "\t\t<CONTACTID>{" + contactList[ j ].ID.ToString().ToUpper() + "}</CONTACTID>\r\n" );
						sb.Append( "\t\t<activityid>{" + actList[ i ].ActivityId.ToString().ToUpper());
						sb.Append( "}</activityid>\r\n" );
						sb.Append( _tab + _xmlTagContactActivityClose + _crlf );
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Returns one "{contact},{activity}" line per activity of every contact; the dates are
		/// used only when bIncludeDateRange is true, and framework errors are not caught here.
		/// </summary>
		public string GetContactActivityListDelimited( bool bIncludeCleared, bool bIncludeDateRange, DateTime dStart, DateTime dEnd )
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			Act.Framework.Contacts.ContactList contactList = ActFwk.Contacts.GetContacts( null);
			Act.Framework.Activities.ActivityList actList;
			StringBuilder sb = new StringBuilder( 10000 );
			ActivityFieldDescriptor fd = new ActivityFieldDescriptor( ActivityField.StartTime );
			ActivitySortCriteria sort = new ActivitySortCriteria( fd, System.ComponentModel.ListSortDirection.Ascending );
			ArrayList alFilters = new ArrayList();
			ActivityFieldDescriptor fClear = new ActivityFieldDescriptor( ActivityField.Cleared );
			ActivityComparisonFilterCriteria cfc = new ActivityComparisonFilterCriteria( fClear, ComparisonFilterCriteria.Operation.Equals, 0);
			if ( !bIncludeCleared ) { alFilters.Add( cfc ); }
			IActivityFilterCriteria[] ifilters = (IActivityFilterCriteria[] ) alFilters.ToArray( typeof( IActivityFilterCriteria ) );
			
			for ( int j = 0; j < contactList.Count; j++)
			{
				// Chooses between the two framework overloads: with the flag set, dStart and dEnd
				// narrow the query; otherwise both are ignored.
				if ( bIncludeDateRange)
				{
					actList = ActFwk.Activities.GetActivitiesForContact( sort, ifilters, 
						contactList[ j ], dStart, dEnd, FirstInstanceRestriction.AllInstances );
				}
				else
				{
					actList = ActFwk.Activities.GetActivitiesForContact( sort, ifilters,
						contactList[ j ], FirstInstanceRestriction.AllInstances );
				}
				if ( actList.Count > 0 )
				{
					for ( int i = 0; i < actList.Count ; i++)
					{
						// Each line is the braced upper-case contact GUID, a comma, the braced
						// upper-case activity GUID and CRLF, with no header line.
						sb.Append( "{" + contactList[ j ].ID.ToString().ToUpper() + "}," );
						sb.Append( "{" + actList[ i ].ActivityId.ToString().ToUpper() + "}" );
						sb.Append( "\r\n" );
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Same line format as GetContactActivityListDelimited but for one contact, and the cleared
		/// filter is always added, so only uncleared activities are listed.
		/// </summary>
		public string GetContactActivityListSingleDelimited( string sContactID )
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{
				// First get the contact named by the guid sent in:
				System.Guid[] guidList = { new System.Guid( sContactID ) };
				Act.Framework.Contacts.ContactFieldDescriptor ContactFirstNameField = ActFwk.Contacts.GetContactFieldDescriptor( 
					_tableFieldNameContactFirstName, true );
				SortCriteria[] contactSortCriteria = { new SortCriteria( ContactFirstNameField, 
					System.ComponentModel.ListSortDirection.Ascending) };
				Act.Framework.Contacts.ContactList contactList = 
					ActFwk.Contacts.GetContactsByID( contactSortCriteria, guidList );

				// Now create a filter to get only uncleared activities:
				Act.Framework.Activities.ActivityList actList;
				StringBuilder sb = new StringBuilder( 10000 );
				// The lookup is by one ID, so this loop runs at most once per contact found; the
				// sort and filter are rebuilt on each pass.
				for ( int j = 0; j < contactList.Count; j++)
				{
					ActivityFieldDescriptor fd = new ActivityFieldDescriptor( ActivityField.StartTime );
					ActivitySortCriteria sort = new ActivitySortCriteria( fd, System.ComponentModel.ListSortDirection.Ascending );
					ArrayList alFilters = new ArrayList();
					ActivityFieldDescriptor fClear = new ActivityFieldDescriptor( ActivityField.Cleared );
					ActivityComparisonFilterCriteria cfc = new ActivityComparisonFilterCriteria( fClear, ComparisonFilterCriteria.Operation.Equals, 0);
					alFilters.Add( cfc );
					IActivityFilterCriteria[] ifilters = (IActivityFilterCriteria[] ) alFilters.ToArray( typeof( IActivityFilterCriteria ) );
			
					actList = ActFwk.Activities.GetActivitiesForContact( 
						sort, ifilters,
						contactList[ j ], FirstInstanceRestriction.AllInstances );
					if ( actList.Count > 0 )
					{
						for ( int i = 0; i < actList.Count; i++)
						{
							sb.Append( "{" + contactList[ j ].ID.ToString().ToUpper() + "}," );
							sb.Append( "{" + actList[ i ].ActivityId.ToString().ToUpper() + "}" );
							sb.Append( "\r\n" );
						}
					}
				}
				return sb.ToString();
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Lists, one braced upper-case GUID per CRLF line, each contact with at least one activity
		/// passing the optional cleared filter.
		/// </summary>
		public string GetContactsWithActivities( bool bIncludeCleared )
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{
				Act.Framework.Contacts.ContactList contactList = ActFwk.Contacts.GetContacts( null );
				Act.Framework.Activities.ActivityList actList;
				StringBuilder sb = new StringBuilder( 10000 );
				ActivityFieldDescriptor fd = new ActivityFieldDescriptor( ActivityField.StartTime );
				ActivitySortCriteria sort = new ActivitySortCriteria( fd, System.ComponentModel.ListSortDirection.Ascending );
				ArrayList alFilters = new ArrayList();
				ActivityFieldDescriptor fClear = new ActivityFieldDescriptor( ActivityField.Cleared );
				ActivityComparisonFilterCriteria cfc = new ActivityComparisonFilterCriteria( fClear, ComparisonFilterCriteria.Operation.Equals, 0);
				if ( !bIncludeCleared ) { alFilters.Add( cfc ); }
				IActivityFilterCriteria[] ifilters = (IActivityFilterCriteria[] ) alFilters.ToArray( typeof( IActivityFilterCriteria ) );
				for ( int i = 0; i < contactList.Count ; i++ )
				{
					actList = ActFwk.Activities.GetActivitiesForContact( 
						sort, ifilters,
						contactList[ i ],  FirstInstanceRestriction.AllInstances );
					if ( actList.Count > 0 )
					{
						// Only the contact ID is written, once per contact, however many
						// activities it has.
						sb.Append( "{" + contactList[ i ].ID.ToString().ToUpper() + "}\r\n" );
					}
				}
				return sb.ToString();
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Returns -1 when not connected, otherwise the total number of activities across all
		/// contacts with no filter; it has no try/catch, so framework errors reach the caller.
		/// </summary>
		public int GetContactActivityCount()
		{
			if ( !bConnected )
			{
				return -1;
			}

			int iCount = 0;
			Act.Framework.Contacts.ContactList contactList = ActFwk.Contacts.GetContacts( null );
			{
				Act.Framework.Activities.ActivityList actList;
				for ( int j = 0; j < contactList.Count; j++)
				{
					actList = ActFwk.Activities.GetActivitiesForContact( 
						contactList[ j ], FirstInstanceRestriction.AllInstances);
					// An activity linked to several contacts is counted once for each of them.
					iCount = iCount + actList.Count;
				}
			}
			return iCount;
		}

		/// <summary>
		/// Writes one companycontact element per contact of every company; a contact in several
		/// companies appears once under each, and framework errors are not caught here.
		/// </summary>
		public string GetCompanyContactList()
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			StringBuilder sb = new StringBuilder( 10000 );
			Act.Framework.Contacts.ContactList contactList;
            Act.Framework.Companies.CompanyList compList = ActFwk.Companies.GetCompanies(null);
            Act.Framework.Contacts.ContactFieldDescriptor compFD = ActFwk.Contacts.GetContactFieldDescriptor( 
                _tableFieldNameContactFirstName, true );
            SortCriteria[] compsort = { new SortCriteria( compFD, System.ComponentModel.ListSortDirection.Ascending ) };

			for ( int j = 0; j < compList.Count; j++)
			{
				// Each company's contacts are fetched sorted by first name, so within a company
				// the pairs follow that order.
				contactList = compList[ j ].GetContacts( compsort );
				for ( int i = 0; i < contactList.Count; i++ )
				{
					sb.Append( _tab + _xmlTagCompanyContact + _crlf );
					sb.Append( "\t\t<COMPANYID>{" + compList[ j ].ID.ToString().ToUpper() + "}</COMPANYID>\r\n" );
					sb.Append( "\t\t<CONTACTID>{" + contactList[ i ].ID.ToString().ToUpper() + "}</CONTACTID>\r\n" );
					sb.Append( _tab + _xmlTagCompanyContactClose + _crlf );
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Returns a delimited string containing the list of unique guid pairs.
		/// </summary>
		public string GetCompanyContactListDelimited()
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{
				StringBuilder sb = new StringBuilder( 10000 );
				Act.Framework.Contacts.ContactList contactList;
				Act.Framework.Companies.CompanyList compList = ActFwk.Companies.GetCompanies( null);
				Act.Framework.Contacts.ContactFieldDescriptor compFD = ActFwk.Contacts.GetContactFieldDescriptor(
					_tableFieldNameContactFirstName, true );
				SortCriteria[] compsort = { new SortCriteria( compFD, System.ComponentModel.ListSortDirection.Ascending ) };

				for ( int j = 0; j < compList.Count; j++)
				{
					contactList = compList[ j ].GetContacts( compsort );
					for ( int i = 0; i < contactList.Count; i++ )
					{
						sb.Append( "{" + compList[ j ].ID.ToString().ToUpper() + "}," );
						sb.Append( "{" + contactList[ i ].ID.ToString().ToUpper() + "}" );
						sb.Append( "\r\n" );
					}
				}
				return sb.ToString();
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}

		}

		/// <summary>
		/// Same companycontact elements as GetCompanyContactList, but only for the company whose
		/// GUID is passed in.
		/// </summary>
		public string GetCompanyContactListSingle( string sCompanyID )
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{
				StringBuilder sb = new StringBuilder( 10000 );
				Act.Framework.Contacts.ContactList contactList;

				// First get the company named by the guid sent in:
				System.Guid[] guidList = { new System.Guid( sCompanyID ) };
				Act.Framework.Companies.CompanyFieldDescriptor compFD = ActFwk.Companies.GetCompanyFieldDescriptor( 
					_tableFieldNameCompanyName, true );
				SortCriteria[] compsort = { new SortCriteria( compFD, System.ComponentModel.ListSortDirection.Ascending ) };
				Act.Framework.Companies.CompanyList compListCCL = 
					ActFwk.Companies.GetCompaniesByID( compsort, guidList );
			
				// Get the contacts list for this company:
				Act.Framework.Contacts.ContactFieldDescriptor contactFD = ActFwk.Contacts.GetContactFieldDescriptor( 
					_tableFieldNameContactFirstName, true );
				SortCriteria[] contactsort = { new SortCriteria( contactFD, System.ComponentModel.ListSortDirection.Ascending ) };
				// Only the first company of the lookup result is used; its contacts come back
				// sorted by first name.
				contactList = compListCCL[ 0 ].GetContacts( contactsort );

				// Write the cross-reference table (can be many to many):
				for ( int i = 0; i < contactList.Count; i++ )
				{
					sb.Append( _tab + _xmlTagCompanyContact + _crlf );
					sb.Append( "\t\t<COMPANYID>{" + compListCCL[ 0 ].ID.ToString().ToUpper() + "}</COMPANYID>\r\n" );
					sb.Append( "\t\t<CONTACTID>{" + contactList[ i ].ID.ToString().ToUpper() + "}</CONTACTID>\r\n" );
					sb.Append( _tab + _xmlTagCompanyContactClose + _crlf );
				}
				return sb.ToString();
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}

		}

		/// <summary>
		/// Delimited form of GetCompanyContactListSingle: one "{company},{contact}" CRLF line per
		/// contact of the given company.
		/// </summary>
		public string GetCompanyContactListSingleDelimited( string sCompanyID )
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{
				StringBuilder sb = new StringBuilder( 10000 );
				Act.Framework.Contacts.ContactList contactList;

				// First get the company named by the guid sent in:
				System.Guid[] guidList = { new System.Guid( sCompanyID ) };
				Act.Framework.Companies.CompanyFieldDescriptor compFD = ActFwk.Companies.GetCompanyFieldDescriptor( 
					_tableFieldNameCompanyName, true );
				SortCriteria[] compsort = { new SortCriteria( compFD, System.ComponentModel.ListSortDirection.Ascending ) };
				Act.Framework.Companies.CompanyList compListCCL = 
					ActFwk.Companies.GetCompaniesByID( compsort, guidList );
			
				// Get the contacts list for this company:
				Act.Framework.Contacts.ContactFieldDescriptor contactFD = ActFwk.Contacts.GetContactFieldDescriptor( 
					_tableFieldNameContactFirstName, true );
				SortCriteria[] contactsort = { new SortCriteria( contactFD, System.ComponentModel.ListSortDirection.Ascending ) };
				contactList = compListCCL[ 0 ].GetContacts( contactsort );

				// Write the cross-reference table (can be many to many):
				for ( int i = 0; i < contactList.Count; i++ )
				{
					sb.Append( "{" + compListCCL[ 0 ].ID.ToString().ToUpper() + "}," );
					sb.Append( "{" + contactList[ i ].ID.ToString().ToUpper() + "}" );
					sb.Append( "\r\n" );
				}
				return sb.ToString();
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}

		}

		/// <summary>
		/// Writes one groupcontact element per contact of every group, sorted by first name within
		/// each group; a contact in several groups appears under each.
		/// </summary>
		public string GetGroupContactList()
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{
				StringBuilder sb = new StringBuilder( 10000 );
				Act.Framework.Contacts.ContactList contactList;
				Act.Framework.Groups.GroupList groupList = ActFwk.Groups.GetGroups( null);
				Act.Framework.Contacts.ContactFieldDescriptor fd = ActFwk.Contacts.GetContactFieldDescriptor(
	                _tableFieldNameContactFirstName, true);
				SortCriteria[] sort = { new SortCriteria( fd, System.ComponentModel.ListSortDirection.Ascending) };

				for ( int j = 0; j < groupList.Count; j++)
				{
					contactList = groupList[ j ].GetContacts( sort);
					for ( int i = 0; i < contactList.Count; i++ )
					{
						sb.Append( _tab + _xmlTagGroupContact + _crlf );
						sb.Append( "\t\t<GROUPID>{" + groupList[ j ].ID.ToString().ToUpper() + "}</GROUPID>\r\n" );
						sb.Append( "\t\t<CONTACTID>{" + contactList[ i ].ID.ToString().ToUpper() + "}</CONTACTID>\r\n" );
						sb.Append( _tab + _xmlTagGroupContactClose + _crlf );
					}
				}
				return sb.ToString();
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Same group and contact pairs as GetGroupContactList, written as "{group},{contact}" CRLF
		/// lines.
		/// </summary>
		public string GetGroupContactListDelimited()
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{
				StringBuilder sb = new StringBuilder( 10000 );
				Act.Framework.Contacts.ContactList contactList;
				Act.Framework.Groups.GroupList groupList = ActFwk.Groups.GetGroups( null);
				Act.Framework.Contacts.ContactFieldDescriptor fd = ActFwk.Contacts.GetContactFieldDescriptor(
					_tableFieldNameContactFirstName, true);
				SortCriteria[] sort = { new SortCriteria( fd, System.ComponentModel.ListSortDirection.Ascending) };

				for ( int j = 0; j < groupList.Count; j++)
				{
					contactList = groupList[ j ].GetContacts( sort);
					for ( int i = 0; i < contactList.Count; i++ )
					{
						sb.Append( "{" + groupList[ j ].ID.ToString().ToUpper() + "}," );
						sb.Append( "{" + contactList[ i ].ID.ToString().ToUpper() + "}" );
						sb.Append( "\r\n" );
					}
				}
				return sb.ToString();
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Same groupcontact elements as GetGroupContactList, but only for the group whose GUID is
		/// passed in; only the first group of the lookup result is used.
		/// </summary>
		public string GetGroupContactListSingle( string sGroupID )
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{
				StringBuilder sb = new StringBuilder( 10000 );
				Act.Framework.Contacts.ContactList contactList;

				// First get the group named by the guid sent in:
				System.Guid[] guidList = { new System.Guid( sGroupID ) };
				Act.Framework.Groups.GroupFieldDescriptor groupFD = ActFwk.Groups.GetGroupFieldDescriptor( 
					_tableFieldNameGroupName, true );
				SortCriteria[] groupsort = { new SortCriteria( groupFD, System.ComponentModel.ListSortDirection.Ascending ) };
				Act.Framework.Groups.GroupList groupListCGL = 
					ActFwk.Groups.GetGroupsByID( groupsort, guidList );
			
				// Get the contacts list for this group:
				Act.Framework.Contacts.ContactFieldDescriptor contactFD = ActFwk.Contacts.GetContactFieldDescriptor( 
					_tableFieldNameContactFirstName, true );
				SortCriteria[] contactsort = { new SortCriteria( contactFD, System.ComponentModel.ListSortDirection.Ascending ) };
				contactList = groupListCGL[ 0 ].GetContacts( contactsort );

				// Write the cross-reference table (can be many to many):
				for ( int i = 0; i < contactList.Count; i++ )
				{
					sb.Append( _tab + _xmlTagGroupContact + _crlf );
					sb.Append( "\t\t<GROUPID>{" + groupListCGL[ 0 ].ID.ToString().ToUpper() + "}</GROUPID>\r\n" );
					sb.Append( "\t\t<CONTACTID>{" + contactList[ i ].ID.ToString().ToUpper() + "}</CONTACTID>\r\n" );
					sb.Append( _tab + _xmlTagGroupContactClose + _crlf );
				}
				return sb.ToString();
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Delimited form of GetGroupContactListSingle: one "{group},{contact}" CRLF line per
		/// contact of the given group.
		/// </summary>
		public string GetGroupContactListSingleDelimited( string sGroupID )
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{
				StringBuilder sb = new StringBuilder( 10000 );
				Act.Framework.Contacts.ContactList contactList;

				// First get the group named by the guid sent in:
				System.Guid[] guidList = { new System.Guid( sGroupID ) };
				Act.Framework.Groups.GroupFieldDescriptor groupFD = ActFwk.Groups.GetGroupFieldDescriptor( 
					_tableFieldNameGroupName, true );
				SortCriteria[] groupsort = { new SortCriteria( groupFD, System.ComponentModel.ListSortDirection.Ascending ) };
				Act.Framework.Groups.GroupList groupListCGL = 
					ActFwk.Groups.GetGroupsByID( groupsort, guidList );
			
				// Get the contacts list for this group:
				Act.Framework.Contacts.ContactFieldDescriptor contactFD = ActFwk.Contacts.GetContactFieldDescriptor( 
					_tableFieldNameContactFirstName, true );
				SortCriteria[] contactsort = { new SortCriteria( contactFD, System.ComponentModel.ListSortDirection.Ascending ) };
				contactList = groupListCGL[ 0 ].GetContacts( contactsort );

				// Write the cross-reference table (can be many to many):
				for ( int i = 0; i < contactList.Count; i++ )
				{
					sb.Append( "{" + groupListCGL[ 0 ].ID.ToString().ToUpper() + "}," );
					sb.Append( "{" + contactList[ i ].ID.ToString().ToUpper() + "}" );
					sb.Append( "\r\n" );
				}
				return sb.ToString();
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Writes one contactAccessor element per accessor of the given contact, holding the
		/// contact ID, the accessor type name and the accessor name.
		/// </summary>
		public string GetContactAccessors( string sContactID )
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{
				System.Guid[] contactGuids = { new System.Guid( sContactID )};
				Accessor[] accessorList;
				accessorList = ActFwk.Contacts.GetAccessors( contactGuids );

				StringBuilder sb = new StringBuilder( 10000 );
				for (int i = 0; i < accessorList.Length ; i++)
				{
					sb.Append( _tab + _xmlTagContactAccessor + _crlf );
					// The ID is written from the parsed GUID, not the input text, so an input with
					// braces or in lower case still comes out as braced upper-case GUID text.
					sb.Append( "\t\t<CONTACTID>{" + contactGuids[ 0 ].ToString().ToUpper() + "}</CONTACTID>\r\n" );
					sb.Append( "\t\t<accessortype>" + accessorList[ i ].AccessorType.ToString() + "</accessortype>\r\n" );
					sb.Append( "\t\t<accessorname>" + accessorList[ i ].Name + "</accessorname>\r\n" );
					sb.Append( _tab + _xmlTagContactAccessorClose + _crlf );
				}
				return sb.ToString();
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		#endregion
		#region VARIETY
		/// <summary>
		/// Returns every value in the named field into the XML string.
		/// </summary>
		/// <param name="sField"></param>
		public string GetActivityFieldValues( string sField )
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{
				StringBuilder sb = new StringBuilder( 100000 );
				ArrayList alFilters = new ArrayList();
				ActivityFieldDescriptor fStart = new ActivityFieldDescriptor( ActivityField.StartTime );
				ActivitySortCriteria sort = new ActivitySortCriteria( fStart, System.ComponentModel.ListSortDirection.Ascending );
				ActivityFieldDescriptor fSortBy = new ActivityFieldDescriptor( ActivityField.SortBy );
				// The task list is narrowed by one Contains filter on the SortBy field with the
				// text "0", and the window runs from DateTime.MinValue to DateTime.MaxValue.
				ActivityComparisonFilterCriteria ct = new ActivityComparisonFilterCriteria( 
					fSortBy, ComparisonFilterCriteria.Operation.Contains, "0");
				alFilters.Add( ct );
				IActivityFilterCriteria[] ifilters = (IActivityFilterCriteria[] ) alFilters.ToArray( typeof( IActivityFilterCriteria ) );

				ActivityList actList = ActFwk.Activities.GetTaskListItems( sort, ifilters, DateTime.MinValue, DateTime.MaxValue, 
					FirstInstanceRestriction.FirstInstance, false );
			
				// The descriptor is resolved after the query, and sField is also used verbatim as
				// the child tag name.
				Act.Framework.ComponentModel.DBFieldDescriptor fieldDescriptor = ActFwk.Activities.GetFieldDescriptor( sField );

				sb.Append( _xmlTagVFPData + _crlf );
				for ( int i = 0; i < actList.Count ; i++)
				{
					sb.Append( _tab + _xmlTagActivityValue + _crlf );
					if ( fieldDescriptor.ACTFieldType == Act.Framework.Database.FieldDataType.DateTime )
					{
						sb.Append( "\t\t" + _xmlLT + sField + _xmlGT +
							( fieldDescriptor.GetValue( actList[ i ]) is System.DateTime dValue ? FixDateTime( dValue ) : "" ) +
							_xmlLTClose + sField + _xmlGT + "\r\n" );
					}
					else
					{
						sb.Append( "\t\t" + _xmlLT + sField + _xmlGT +
							System.Security.SecurityElement.Escape( Convert.ToString( fieldDescriptor.GetValue( actList[ i ]) ) ) +
							_xmlLTClose + sField + _xmlGT + "\r\n" );
					}
					sb.Append( _tab + _xmlTagActivityValueClose + _crlf );
				}
				sb.Append( _xmlTagVFPDataClose );
				return sb.ToString();
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		#endregion
		#region MULTI_IMPORT
		/// <summary>
		/// Writes one historytype element per history type, holding its activity type ID, history
		/// type ID, activity type name and name.
		/// </summary>
		public string GetHistoryRecordTypes()
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{
				HistoryType[] histTypes = ActFwk.Histories.GetHistoryTypes();
				StringBuilder sb = new StringBuilder( 10000 );
				for ( int i = 0; i < histTypes.Length; i++ )
				{
					sb.Append( _tab + _xmlTagHistoryType + _crlf );
					sb.Append( "\t\t<activitytypeid>" + histTypes[ i ].ActivityTypeID.ToString() + "</activitytypeid>\r\n" );
					sb.Append( "\t\t<historytypeid>" + histTypes[ i ].HistoryTypeId.ToString() + "</historytypeid>\r\n" );
					sb.Append( "\t\t<activitytype>" + histTypes[ i ].ActivityTypeName.ToString() + "</activitytype>\r\n" );
					sb.Append( "\t\t<name>" + histTypes[ i ].Name.ToString() + "</name>\r\n" );
					sb.Append( _tab + _xmlTagHistoryTypeClose + _crlf );
				}
				return sb.ToString();
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Creates a group, optionally under a parent, after checking names; nothing is created
		/// when the name already exists or a requested parent is not found.
		/// </summary>
		public string CreateGroup( string sGroupName, string sGroupDesc, bool bSubGroup, string sParentGroup )
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{
				// Both flags start false and are set only by a match in the scans below.
				bool bNameFound = false;
				bool bParentFound = false;
				
				// It would seem strange that Act adds a group named "All" to a new database (2005, 2006, maybe
				// 2007), but the Group.GetGroups() method returns a list with a presumably blank group in it:
				Act.Framework.Groups.GroupList groupList = ActFwk.Groups.GetGroups( null);
				// The values are only placeholders until a matching name is found, so an empty
				// group list still lets the first group be created.
				Act.Framework.Groups.Group groupFound = null;
				Act.Framework.Groups.Group parentGroupFound = null;

				if ( groupList.Count != 0 )
				{
					// Names are compared with exact, case-sensitive equality against each group's
					// ToString text, and the scan does not stop at a match.
					for ( int i = 0; i < groupList.Count; i++ )
					{
						if ( groupList[ i ].ToString() == sGroupName )
						{
							groupFound = groupList[ i ];
							bNameFound = true;
						}
					}
				}
				// The name check runs before the parent check, so a duplicate name is reported
				// even when the parent is also absent.
				if ( bNameFound ) { return _errorGroupNameAlreadyExists; }
				
				// The parent is looked up only for a subgroup; when bSubGroup is false,
				// sParentGroup is ignored. With several groups of the parent's name, the last one
				// scanned wins.
				if ( bSubGroup && groupList.Count != 0 )
				{
					for (int i = 0; i < groupList.Count; i++)
					{
						if ( groupList[ i ].ToString() == sParentGroup )
						{
							parentGroupFound = groupList[ i ];
							bParentFound = true;
						}
					}
				}
				if ( bSubGroup && !bParentFound ) { return _errorParentGroupDoesNotExist; }

				// The variable is reused for the new group; the name and description are set on it
				// before the single Update call below.
				groupFound = ActFwk.Groups.CreateGroup();
				groupFound.Name = sGroupName;
				// The description is written through the generic field descriptor for the group
				// description column rather than a group property.
				MutableEntityFieldDescriptor descDesc = ActFwk.GetFieldDescriptor(
					_tableFieldNameGroupDescription, true);
				descDesc.SetValue( groupFound, sGroupDesc );
				if ( bSubGroup)
				{
					// The parent is set before Update, so the new group is saved in one step
					// together with its parent link.
					groupFound.SetParent( parentGroupFound );
				}
				groupFound.Update();
				return _successMessage;
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Finds a group by exact name, clears its static contacts and saves it; an unknown name
		/// returns the not-exists message and changes nothing.
		/// </summary>
		public string ClearGroupContacts( string sGroupName )
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{
				bool bNameFound = false;
				Act.Framework.Groups.GroupList groupList = ActFwk.Groups.GetGroups( null);
				// Same placeholder pattern as in CreateGroup: an empty group list returns the
				// "does not exist" message.
				Act.Framework.Groups.Group groupFound = null;

				if ( groupList.Count != 0 )
				{
					for ( int i = 0; i < groupList.Count; i++ )
					{
						// The same exact, case-sensitive ToString match as in CreateGroup; if
						// several groups share the name, the last one scanned is cleared.
						if ( groupList[ i ].ToString() == sGroupName )
						{
							groupFound = groupList[ i ];
							bNameFound = true;
						}
					}
				}
				if ( !bNameFound ) { return _errorGroupDoesNotExist; }

				// The clearing is followed by Update, the same pattern the other write methods use
				// to save a group.
				groupFound.ClearStaticContacts();
				groupFound.Update();
				return _successMessage;
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Appends contacts, given as comma-separated GUIDs, to the static contacts of a named
		/// group; the group is found first, so an unknown group is reported before any ID is
		/// parsed.
		/// </summary>
		public string AddContactsToGroup( string sContactIDList, string sGroupName )
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{
				StringBuilder sb = new StringBuilder( 10000 );
				bool bNameFound = false;
				Act.Framework.Contacts.ContactList contactList;
				Act.Framework.Groups.GroupList groupList = ActFwk.Groups.GetGroups( null);
				Act.Framework.Groups.Group groupFound = null;

				if ( groupList.Count != 0 )
				{
					for ( int i = 0; i < groupList.Count; i++ )
					{
						if ( groupList[ i ].ToString() == sGroupName )
						{
							groupFound = groupList[ i ];
							bNameFound = true;
						}
					}
				}
				if ( !bNameFound ) { return _errorGroupDoesNotExist; }

				Act.Framework.Contacts.ContactFieldDescriptor fd = ActFwk.Contacts.GetContactFieldDescriptor(
					_tableFieldNameContactFirstName, true);
				SortCriteria[] sort = { new SortCriteria( fd, System.ComponentModel.ListSortDirection.Ascending) };

				// Entries are not trimmed or skipped: an empty list splits into one empty entry
				// and a trailing comma adds one, and either makes the Guid constructor throw, so
				// no contact is added.
				string[] contactIDArray = sContactIDList.Split( ',' );
				// The split count is recorded first; for "a,b" the note reads 2, but if a later
				// step throws, these notes are dropped and only the error text is returned.
				sb.Append( "\r\n" + _contactIDCountAfterSplitPrefix + contactIDArray.GetLength( 0 ).ToString() );

				System.Guid[] selectedContactIDArray = new System.Guid[ contactIDArray.GetLength( 0 ) ];
				// All IDs are parsed before the lookup, so one bad entry stops the whole call
				// before the group is changed.
				for (int i = 0; i < contactIDArray.GetLength( 0 ); i++ )
				{
					selectedContactIDArray[ i ] = new System.Guid( contactIDArray[ i ] );
				}
				contactList = ActFwk.Contacts.GetContactsByID( sort, selectedContactIDArray );
				// The contacts are appended and then saved through Update on the group.
				groupFound.AppendStaticContacts( contactList );
				groupFound.Update();
				sb.Append( "\r\n" + _receivedContactIDListPrefix + sContactIDList );
				// The result is the success message followed by CRLF-separated notes with the
				// split count and the raw ID list, so it is not equal to the bare success text.
				return _successMessage + sb.ToString();
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		public string GetDatabaseInfo( string sItem )
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{
				// The item name is upper-cased before matching; every branch returns text read
				// from the framework database object, and an unknown item is echoed back in the
				// error.
				switch ( sItem.ToUpper() )
				{
					case _databaseInfoItemActualSize:
						// Reports the size with " MB" appended.
						return ActFwk.ActDatabase.DatabaseActualSize.ToString() + _space + _MBSuffix;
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
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Looks up the contact by GUID and attaches the file to it through AddDocumentToEntities,
		/// passing only the contact list and leaving the group and company lists null.
		/// </summary>
		public string AddDocumentToContact( string sDocumentFile, string sContactGuid )
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{
				Act.Framework.Contacts.ContactFieldDescriptor contactFD = ActFwk.Contacts.GetContactFieldDescriptor( 
					_tableFieldNameContactFirstName, true );
				SortCriteria[] contactsort = { new SortCriteria( contactFD, System.ComponentModel.ListSortDirection.Ascending ) };
				System.Guid[] guidList = { new System.Guid( sContactGuid ) };
				Act.Framework.Contacts.ContactList contactList = 
					ActFwk.Contacts.GetContactsByID( contactsort, guidList );
				if ( contactList[ 0 ] == null ) { return "Error: Contact not found."; }
				return this.AddDocumentToEntities( contactList, null, null, sDocumentFile );
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Looks up the company by GUID and passes it in the third, company position of
		/// AddDocumentToEntities, with null contact and group lists.
		/// </summary>
		public string AddDocumentToCompany( string sDocumentFile, string sCompanyGuid )
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{
				Act.Framework.Companies.CompanyFieldDescriptor compFD = ActFwk.Companies.GetCompanyFieldDescriptor( 
					_tableFieldNameCompanyName, true );
				SortCriteria[] compsort = { new SortCriteria( compFD, System.ComponentModel.ListSortDirection.Ascending ) };
				System.Guid[] guidList = { new System.Guid( sCompanyGuid ) };
				Act.Framework.Companies.CompanyList compList = 
					ActFwk.Companies.GetCompaniesByID( compsort, guidList );
				if ( compList[ 0 ] == null ) { return "Error: Company not found."; }
				return this.AddDocumentToEntities( null, null, compList, sDocumentFile );
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Looks up the group by GUID and passes it in the second, group position of
		/// AddDocumentToEntities, with null contact and company lists.
		/// </summary>
		public string AddDocumentToGroup( string sDocumentFile, string sGroupGuid )
		{
			if ( !bConnected )
			{
				return _errorNotConnected;
			}

			try
			{
				Act.Framework.Groups.GroupFieldDescriptor groupFD = ActFwk.Groups.GetGroupFieldDescriptor( 
					_tableFieldNameGroupName, true );
				SortCriteria[] groupsort = { new SortCriteria( groupFD, System.ComponentModel.ListSortDirection.Ascending ) };
				System.Guid[] guidList = { new System.Guid( sGroupGuid ) };
				Act.Framework.Groups.GroupList groupList = 
					ActFwk.Groups.GetGroupsByID( groupsort, guidList );
				if ( groupList[ 0 ] == null ) { return "Error: Group not found."; }
				return this.AddDocumentToEntities( null, groupList, null, sDocumentFile );
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Shared by the three AddDocumentTo methods: creates an attachment for the file, records a
		/// Document history that carries it for the given lists, and saves it. Its own catch means
		/// the callers' catch blocks never see these exceptions.
		/// </summary>
		private string AddDocumentToEntities( Act.Framework.Contacts.ContactList cList, 
			Act.Framework.Groups.GroupList gList, Act.Framework.Companies.CompanyList compList, 
			string sDocumentFile )
		{
			try
			{
				// The file path is passed as both of the two string arguments, with
				// AttachmentMate.AddContactHistory and a false flag.
				Attachment fileAttachment = 
					ActFwk.SupplementalFileManager.CreateAttachment( AttachmentMate.AddContactHistory, 
					sDocumentFile, sDocumentFile, false );
				HistoryType ht = new HistoryType( SystemHistoryType.Document );
				// Both history times are taken from the local clock, the file path again fills
				// both string arguments, and the GUID argument is Guid.Empty.
				Act.Framework.Histories.History newHistory = 
					ActFwk.Histories.CreateHistory( cList, gList, compList, System.Guid.Empty, ht, false, System.DateTime.Now,
					System.DateTime.Now, sDocumentFile, sDocumentFile, fileAttachment );
				// The history is saved only by this Update; the attachment is not saved separately
				// here.
				newHistory.Update();

				return _successMessage;
			}
			catch ( Exception e )
			{
				return _errorMessagePrefix + e.ToString();
			}
		}

		/// <summary>
		/// Builds date text from the value's own components with no zero padding, no fraction and
		/// no time zone conversion: month 3, day 5 and 9:07:00 give "-3-5T9:7:0" after the year.
		/// </summary>
		private string FixDateTime( DateTime dT )
		{
			return dT.Year.ToString() + "-" + 
				dT.Month.ToString() + "-" + 
				dT.Day.ToString() + "T" + 
				dT.Hour.ToString() + ":" +
				dT.Minute.ToString() + ":" +
				dT.Second.ToString() ;
		}
		
		private string FixDateTime( string cInString )
		{
			// Convert a date/time string with an AM/PM suffix to a yyyy-xx-xxThh:mm:ss format
			// with a 24-hour time:
			string cOutString, dateOnly, timeOnly, meridian;
			int iHour;
			
			dateOnly = cInString.Substring( 6, 4 ) + "-" + cInString.Substring( 3, 2) + "-" + cInString.Substring( 0, 2 );
			timeOnly = LANRANIAUtil.VFPStrings.GetWordNum( cInString, 2, ' ' );
			meridian = LANRANIAUtil.VFPStrings.GetWordNum( cInString, 3, ' ' );
			iHour = int.Parse( LANRANIAUtil.VFPStrings.GetWordNum( timeOnly, 1, ':' ) );
			if ( meridian == "AM" )
			{
				if ( iHour == 12 )
				{
					cOutString = dateOnly + 
						"T00:" + LANRANIAUtil.VFPStrings.GetWordNum( timeOnly, 2, ':' ) +
						":" + LANRANIAUtil.VFPStrings.GetWordNum( timeOnly, 3, ':' );
				}
				else
				{
					cOutString = dateOnly + "T" + timeOnly;
				}
			}
			else
			{
				if ( iHour == 12 )
				{
					cOutString = dateOnly + "T" + timeOnly;
				}
				else
				{
					cOutString = dateOnly + "T" + ( iHour + 12 ).ToString() +
						":" + LANRANIAUtil.VFPStrings.GetWordNum( timeOnly, 2, ':' ) + 
						":" + LANRANIAUtil.VFPStrings.GetWordNum( timeOnly, 3, ':' );
				}
			}
			return cOutString;		
		}
		#endregion
	}
}
