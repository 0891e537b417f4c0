using Microsoft.ApplicationBlocks.Data;
using Project.Models.Functions;
using Project.Models.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;



namespace Project.Data.DAL
{
    public class DALCommon : CommonFunctions
    {
        public const string _saveSuccess = "Saved Successfully";
        public const string _deleteSuccess = "Deleted Successfully";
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

        public string GetConectionString(string keyName = "")
        {
            cnnstring = string.IsNullOrEmpty(keyName) ? "con" : keyName;
            return getSQLConnect( cnnstring);
        }
        public SqlConnection openConnection()
        {

            var cnn = new SqlConnection();
            try
            {

                CnnString =   getSQLConnect( cnnstring);
                cnn.ConnectionString = CnnString;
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
            cnn.Dispose();

        }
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
                                row[prop.Name] = "";
                                continue;
                            }
                            var dt = (DateTime)prop.GetValue(item);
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




        internal ResponseErrorDetails SetOutPutVariables(SqlParameter[] objSqlParameter, ResponseErrorDetails responseErrorDetails)
        {
            foreach (var item in objSqlParameter)
            {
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
            if (responseErrorDetails.statusCode <= 0)
            {
                responseErrorDetails.statusCode = 200;
            }
            return responseErrorDetails;
        }
    }
    public static class XUtility
    {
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
