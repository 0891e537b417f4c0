/*
 * Holds a connection-string key (default "con") in cnnstring, resolves it through getSQLConnect,
 * and opens and closes SqlConnections with it. It also turns typed lists into DataTables, screens
 * caller-written filter or sort text against a type's properties, and copies stored-procedure
 * output parameters into a ResponseErrorDetails. cnnstring is shared state: GetConectionString
 * overwrites it, and openConnection reads it later, so the last key resolved decides which
 * connection opens. XUtility adds a DataTable extension that reorders columns.
 */
using Microsoft.ApplicationBlocks.Data;
using Project.Models.Functions;
using Project.Models.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;



namespace Project.Data.DAL
{
    public class DALCommon : CommonFunctions
    {
        public const string _saveSuccess = "Saved Successfully";
        public const string _deleteSuccess = "Deleted Successfully";
        /// <summary>
        /// A key name handed to getSQLConnect, not connection text; CnnString reads and writes the
        /// same field.
        /// </summary>
        public string cnnstring = "";
        public DALCommon()
        {
            CnnString = "con";
        }
        public string CnnString
        {
            get
            {
                return cnnstring;
            }
            set
            {
                cnnstring = (value);
            }
        }

        /// <summary>
        /// A null or empty keyName falls back to "con", and the chosen key stays in cnnstring for
        /// later openConnection calls.
        /// </summary>
        public string GetConectionString(string keyName = "")
        {
            cnnstring = string.IsNullOrEmpty(keyName) ? "con" : keyName;
            return getSQLConnect( cnnstring);
        }
        /// <summary>
        /// Returns an open connection that the caller owns and should pass to CloseConnection; if
        /// opening fails, the exception is thrown again to the caller.
        /// </summary>
        public SqlConnection openConnection()
        {

            var cnn = new SqlConnection();
            try
            {

                cnn.ConnectionString = getSQLConnect(cnnstring);
                cnn.Open();
            }
            catch (Exception ex)
            {
                if (cnn.State == ConnectionState.Open)
                {
                    cnn.Close();
                }
                throw ex;
            }

            return cnn;
        }
        public void CloseConnection(SqlConnection cnn)
        {
            if (cnn.State == ConnectionState.Open)
            {
                cnn.Close();
            }
            // Dispose runs whatever the state, so a connection that was never opened is still
            // released.
            cnn.Dispose();

        }
        /// <summary>
        /// Makes one column per public property of T, in descriptor order, keeping only names found
        /// in Columns (case-sensitive) when a list is given. Nullable property types become their
        /// underlying column type, and null values are stored as DBNull. With convertdate, DateTime
        /// and DateTime? properties become string columns.
        /// </summary>
        public DataTable ConvertToDataTable<T>(IList<T> data, List<string> Columns = null, bool convertdate = false)
        {
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(typeof(T));
            DataTable table = new DataTable();

            foreach (PropertyDescriptor prop in props)
            {
                bool validProp = true;
                if (Columns != null)
                {
                    validProp = false;
                    if (Columns.Contains(prop.Name))
                    {
                        validProp = true;
                    }

                }
                if (validProp && convertdate)
                {



                    if ((prop.PropertyType.Name.Equals("DateTime") || prop.PropertyType == typeof(DateTime?)))
                    {
                        table.Columns.Add(prop.Name, typeof(string));
                        continue;
                    }
                }
                if (validProp)
                {
                    table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                }


            }

            foreach (T item in data)
            {
                DataRow row = table.NewRow();
                // Repeats the column filter from the first loop so each assignment hits a column
                // made there; if the two loops differ, row[prop.Name] throws on a missing column.
                foreach (PropertyDescriptor prop in props)
                {
                    bool validProp = true;
                    if (Columns != null)
                    {
                        validProp = false;
                        if (Columns.Contains(prop.Name))
                        {
                            validProp = true;
                        }

                    }
                    if (validProp && convertdate)
                    {
                        if ((prop.PropertyType.Name.Equals("DateTime") || prop.PropertyType == typeof(DateTime?)))
                        {
                            if (prop.GetValue(item) == null)
                            {
                                // A null DateTime? becomes an empty string, and continue skips the
                                // DBNull assignment below.
                                row[prop.Name] = "";
                                continue;
                            }
                            var dt = (DateTime)prop.GetValue(item);
                            // Writes day, month and four-digit year separated by slashes.
                            row[prop.Name] = dt.ToString("dd/MM/yyyy");
                            continue;
                        }
                    }
                    if (validProp)
                    {

                        row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;
                    }
                }
                table.Rows.Add(row);
            }
            return table;
        }




        /// <summary>
        /// Compared case-insensitively, so "WHERE" and "Desc" pass too.
        /// </summary>
        private static readonly HashSet<string> clauseWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "where", "order", "by", "and", "or", "not", "between", "like", "in", "is", "null", "asc", "desc", "datepart", "isnull", "getdate", "mm", "dd", "yy", "month", "year" };

        /// <summary>
        /// A caller's whereClause or orderBy as it is, when it holds only columns of T, the words above, numbers,
        /// quoted values (no backslash) and comparisons; anything else (another table, a statement, a comment) is refused
        /// </summary>
        internal string SafeClause<T>(string clause)
        {
            // Groups in order: a quoted value with no backslash or inner quote, an identifier
            // (group 1), a number, two-character comparisons, single-character operators, and any
            // other non-space character (group 3). A lone quote or ";" lands in group 3 and is
            // refused. An identifier passes if it is a listed word or a public instance property
            // of T, matched ignoring case.
            foreach (Match token in Regex.Matches(clause ?? "", @"'[^'\\]*'|([A-Za-z_]\w*)|\d+(\.\d+)?|<>|!=|<=|>=|[=<>(),]|(\S)"))
            {
                if (token.Groups[3].Success || (token.Groups[1].Success && !clauseWords.Contains(token.Value)
                    && typeof(T).GetProperty(token.Value, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase) == null))
                    throw new Exception("Invalid filter: " + token.Value);
            }
            // Returns the input unchanged, so a null clause comes back as null.
            return clause;
        }

        internal ResponseErrorDetails SetOutPutVariables(SqlParameter[] objSqlParameter, ResponseErrorDetails responseErrorDetails)
        {
            foreach (var item in objSqlParameter)
            {
                // Exact parameter names only; null or DBNull values leave the existing field as it
                // was, and a value of another type fails the cast.
                if (item.ParameterName == "@statusCode" && !(item.Value is DBNull) && item.Value != null)
                {
                    responseErrorDetails.statusCode = (int)item.Value;
                }
                else if (item.ParameterName == "@errorMsg" && !(item.Value is DBNull) && item.Value != null)
                {
                    responseErrorDetails._errorMsg = (string)item.Value;
                }
                else if (item.ParameterName == "@displayMsg" && !(item.Value is DBNull) && item.Value != null)
                {

                    responseErrorDetails.displayMsg = (string)item.Value;
                }
            }
            // A status of zero or below becomes 200.
            if (responseErrorDetails.statusCode <= 0)
            {
                responseErrorDetails.statusCode = 200;
            }
            return responseErrorDetails;
        }
    }
    public static class XUtility
    {
        /// <summary>
        /// Moves the named columns to positions 0, 1, 2 in the order given, and unlisted columns
        /// follow them. For columns A, B, C, calling SetColumnsOrder("C", "A") gives C, A, B. An
        /// unknown name makes the indexer return null, and SetOrdinal then throws.
        /// </summary>
        public static void SetColumnsOrder(this DataTable table, params String[] columnNames)
        {
            int columnIndex = 0;
            foreach (var columnName in columnNames)
            {
                table.Columns[columnName].SetOrdinal(columnIndex);
                columnIndex++;
            }
        }
    }
}
