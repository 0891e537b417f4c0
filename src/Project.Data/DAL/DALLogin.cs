/*
 * Handles login-related data access: validating credentials, changing a password, loading user
 * rights and menus, reading a user for editing, and listing login history. Credential input
 * arrives as a single encoded trackingId, which ToBase64ToString turns into comma-separated fields
 * before they are sent as procedure parameters. Each method runs one stored procedure, maps the
 * rows, closes the reader, copies the output status parameters through SetOutPutVariables, and
 * places a JSON payload in responseContent. Exceptions are caught and converted by ReturnResponse.
 */
using Microsoft.ApplicationBlocks.Data;
using Newtonsoft.Json;
using Project.Models.Functions;
using Project.Models.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Project.Data.DAL
{
    public class DALLogin : DALCommon
    {
        /// <summary>
        /// Shared by every method of this instance as the object that is filled and returned. Each
        /// call overwrites it.
        /// </summary>
        ResponseErrorDetails responseErrorDetails;
        /// <summary>
        /// The token is optional because ValidateUserDAL and getEditUserDetails do not use it.
        /// updateUserPassword, GetUserRights and getUserLoginHistory read _tokenData.userId, so
        /// they need a non-null token.
        /// </summary>
        tokenDetails _tokenData;

        public DALLogin(tokenDetails token = null)
        {
            _tokenData = token;
            responseErrorDetails = new ResponseErrorDetails();
        }

        /// <summary>
        /// Validate User based on username & password
        /// </summary>
        /// <param name="trackingId"></param>
        /// <returns></returns>
        public ResponseErrorDetails ValidateUserDAL(string trackingId)
        {
            try
            {
                trackingId = trackingId.ToBase64ToString();
                // The decoded value is split as username, password, IP. The username runs up to
                // the first comma, the IP follows the last comma, and the password is everything
                // between them, so it may contain commas. For example, "a,b,c,d" gives username
                // "a", password "b,c" and IP "d". With fewer than two commas the Substring length
                // is negative, and the exception is turned into an error response.
                SqlParameter[] sqlParam =
                    {
                       new SqlParameter("@username",trackingId.Split(',')[0]),
                       new SqlParameter("@password",trackingId.Substring(trackingId.IndexOf(',') + 1, trackingId.LastIndexOf(',') - trackingId.IndexOf(',') - 1)),
                       new SqlParameter("@ipAddress",trackingId.Split(',').Last()),
                       new SqlParameter("@statusCode",responseErrorDetails.statusCode){Direction=ParameterDirection.Output,Size=50},
                       new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){Direction=ParameterDirection.Output,Size=int.MaxValue},
                       new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){Direction=ParameterDirection.Output,Size=int.MaxValue}
                    };
                SqlDataReader dr = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_LoginStatus", sqlParam);
                List<tokenDetails> lstErrors = DataReaderMapToList<tokenDetails>(dr);
                dr.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(sqlParam, responseErrorDetails);
                // When no row comes back, a blank tokenDetails is added so that lstErrors[0] below
                // can be read. A non-empty result sets the success message.
                if (lstErrors.Count() == 0)
                {
                    lstErrors.Add(new tokenDetails());
                }
                else
                {
                    responseErrorDetails.displayMsg = "Loged In Successfully";
                }
                tokenDetails loginUserDetails = lstErrors[0];
                // Only a positive userId counts as a valid login. The row gets the IP sent in the
                // trackingId, and is then serialized and passed through AppSettingsGet.encrypt
                // into the trackingId returned with status true. Any other result returns only
                // status false.
                if (loginUserDetails.userId > 0)
                {
                    //update IPaddress
                    loginUserDetails.ipAddress = trackingId.Split(',').Last();

                    string loginissuanceJsonstring = JsonConvert.SerializeObject(loginUserDetails);
                    responseErrorDetails.responseContent = JsonConvert.SerializeObject(new
                    {
                        status = true,
                        trackingId = AppSettingsGet.encrypt(loginissuanceJsonstring)
                    });
                }
                else
                {
                    responseErrorDetails.responseContent = JsonConvert.SerializeObject(new { status = false });
                }
            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }

        public ResponseErrorDetails updateUserPassword(string trackingId)
        {
            try
            {
                trackingId = trackingId.ToBase64ToString();
                // The decoded value is split at the first comma only. The old password is the text
                // before it and the new password is everything after, so "x,y,z" gives old "x" and
                // new "y,z". Without a comma, indexing [1] throws and the catch turns this into an
                // error response.
                SqlParameter[] sqlParam =
                    {
                       new SqlParameter("@oldpass",trackingId.Split(',')[0]),
                       new SqlParameter("@passwords",trackingId.Split(new[] { ',' }, 2)[1]),
                       new SqlParameter("@createdBy",_tokenData.userId),
                       new SqlParameter("@statusCode",responseErrorDetails.statusCode){Direction=ParameterDirection.Output,Size=50},
                       new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){Direction=ParameterDirection.Output,Size=int.MaxValue},
                       new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){Direction=ParameterDirection.Output,Size=int.MaxValue}
                    };
                SqlDataReader dr = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_updateUserPassword", sqlParam);
                List<tokenDetails> loginUserDetails = DataReaderMapToList<tokenDetails>(dr);
                dr.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(sqlParam, responseErrorDetails);
            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;

        }

        public ResponseErrorDetails GetUserRights()
        {
            try
            {
                SqlParameter[] sqlParam =
                    {
                       new SqlParameter("@userid",_tokenData.userId),
                       new SqlParameter("@statusCode",responseErrorDetails.statusCode){Direction=ParameterDirection.Output,Size=50},
                       new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){Direction=ParameterDirection.Output,Size=int.MaxValue},
                       new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){Direction=ParameterDirection.Output,Size=int.MaxValue}
                    };
                // The procedure returns two result sets: first the user's details, then the menu
                // entries.
                SqlDataReader dr = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getUserRights", sqlParam);
                List<LoggedInUserDetails> publicControlList = DataReaderMapToList<LoggedInUserDetails>(dr);

                // NextResult runs first in this condition, so the reader moves to the menu set
                // even when no user row was found. Menus are attached only to the first user row.
                if (dr.NextResult() && publicControlList.Count() > 0)
                {
                    List<MenuList> publicControlType = DataReaderMapToList<MenuList>(dr);
                    publicControlList[0].menuDetails = publicControlType;
                }
                dr.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(sqlParam, responseErrorDetails);

                // If no user row came back, an empty LoggedInUserDetails is serialized instead, so
                // responseContent always holds one object.
                if (publicControlList.Count() == 0)
                {
                    publicControlList.Add(new LoggedInUserDetails());
                }

                LoggedInUserDetails loginUserDetails = publicControlList[0];
                responseErrorDetails.responseContent = JsonConvert.SerializeObject(loginUserDetails);
            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;

        }

        public ResponseErrorDetails getEditUserDetails(string trackingId)
        {
            try
            {
                trackingId = trackingId.ToBase64ToString();
                SqlParameter[] sqlParam =
                    {
                       new SqlParameter("@userid",trackingId),
                       new SqlParameter("@statusCode",responseErrorDetails.statusCode){Direction=ParameterDirection.Output,Size=50},
                       new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){Direction=ParameterDirection.Output,Size=int.MaxValue},
                       new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){Direction=ParameterDirection.Output,Size=int.MaxValue}
                    };
                SqlDataReader dr = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getEditUserDetails", sqlParam);
                List<User> name = DataReaderMapToList<User>(dr);
                dr.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(sqlParam, responseErrorDetails);
                // An empty result is reported through the catch block, so the response carries the
                // message "MissingUser".
                if(name.Count() == 0)
                {
                    throw new Exception("MissingUser");
                }
                User loginUserDetails = name[0];
                responseErrorDetails.responseContent = JsonConvert.SerializeObject(loginUserDetails);
            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }

        public ResponseErrorDetails getUserLoginHistory()
        {
            try
            {
                SqlParameter[] sqlParam =
                    {
                       new SqlParameter("@userid",_tokenData.userId)
                    };
                SqlDataReader dr = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getUserLoginHistory", sqlParam);
                List<User> loginHistory = DataReaderMapToList<User>(dr);
                dr.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(sqlParam, responseErrorDetails);
                // Only loginDate and ipAddress of each history row are sent back, as a JSON array.
                responseErrorDetails.responseContent = JsonConvert.SerializeObject(loginHistory.Select(x => new
                { loginDate = x.loginDate, ipAddress = x.ipAddress }));
            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }
    }
}
