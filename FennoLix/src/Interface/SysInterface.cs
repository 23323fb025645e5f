/*
 * Wraps the backend's HTTP endpoints as static calls for a desktop client: version check, CA
 * sign-in, captcha and password login, current-user lookup, scoring-scheme and formula queries,
 * file upload and download, seal lookup, PDF hash signing and signature verification. Each method
 * builds a Hashtable or JSON string and sends it through HttpTool. It then logs the raw reply with
 * Log.data and parses it with JavaScriptSerializer, and most methods read the "success" flag
 * before pulling fields out of "data". login and getAuthorization return a token string, which
 * callers pass as the token argument of the later calls; these forward it to HttpTool. No state is
 * kept between calls. checkLatestVersion and verify turn any exception into false, while the other
 * methods rethrow.
 */
using FennoLix.ErrLog;
using FennoLix.http;
using FennoLix.Http;
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web.Script.Serialization;

namespace FennoLix.Interface
{
    public class SysInterface
    {
        /// <summary>
        /// 客户端版本检查
        /// </summary>
        /// <param name="clientType">1：银针 2：电子围网</param>
        /// <param name="dyna">获取更新包数据</param>
        /// <returns></returns>
        public static bool checkLatestVersion(string clientType, ref dynamic dyna)
        {
            // Any failure ends in the catch and returns false, so a false result does not say why.
            // This covers a network error, a reply that is not JSON, or a reply without a
            // "success" key.
            try
            {
                // The locally configured version and the clientType are sent as GET parameters
                // with no token. Whatever the server puts in data is handed back unchanged.
                string version = ConfigData.getVersion();
                Hashtable param = new Hashtable();
                param.Add("version", version);
                param.Add("clientType", clientType);

                string result = HttpTool.doHttpGet("/pm/TcClientVersionController/get", param);

                JavaScriptSerializer jss = new JavaScriptSerializer();
                dynamic objInfo = jss.Deserialize<dynamic>(result);

                // Logging follows parsing here, so a reply that fails to deserialize is not logged
                // before the method returns false.
                Log.data("/pm/TcClientVersionController/get", result);
                //解析访问结果
                if (objInfo["success"] == true)
                {
                    // dyna is written only on success; on a false return it keeps whatever value
                    // the caller passed in.
                    dyna = objInfo["data"];
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        //获取验签地址
        public static string getsign()
        {
            try
            {
                Hashtable param = new Hashtable();
                // No parameters and no token are sent. A successful reply returns data as-is, a
                // failed one returns null, and transport or parse errors are rethrown.
                string result = HttpTool.doHttpGet("/sys/ca/getsign", param);

                Log.data("/sys/ca/getsign", result);
                //解析访问结果
                JavaScriptSerializer jss = new JavaScriptSerializer();
                dynamic objInfo = jss.Deserialize<dynamic>(result);

                if (objInfo["success"] == true)
                {
                    return objInfo["data"];
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //登陆验证
        public static string login(string signed, string source)
        {
            try
            {
                // The JSON body is built by concatenation, with each value placed between quotes.
                // For example, signed "abc" and source "xyz" give {"signed":"abc","source":"xyz"}.
                string arguments = @"{""signed"":""" + signed
                    + @""",""source"":""" + source + @"""}";
                string result = HttpTool.doHttpPost("/auth/login/ca", arguments);

                Log.data("/auth/login/ca", result);

                //解析访问结果
                JavaScriptSerializer jss = new JavaScriptSerializer();
                dynamic objInfo = jss.Deserialize<dynamic>(result);

                if (objInfo["success"] == true)
                {
                    // The token is read from data.token; if that key is absent the lookup throws
                    // and the exception is rethrown to the caller.
                    return objInfo["data"]["token"];
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //获取签名和验证码
        public static bool getImage(ref string identity, ref string image, ref string message)
        {
            try
            {
                Hashtable param = new Hashtable();
                // The captcha endpoint is called with an empty parameter table and no token.
                string result = HttpTool.doHttpGet("/auth/code/image", param);

                Log.data("/auth/code/image", result);

                //解析访问结果
                JavaScriptSerializer jss = new JavaScriptSerializer();
                dynamic objInfo = jss.Deserialize<dynamic>(result);

                if (objInfo["success"] == true)
                {
                    // On success identity and image are filled and message is left untouched. On
                    // failure only message is filled, so which ref values are meaningful depends
                    // on the return value.
                    identity = objInfo["data"]["identity"];
                    image = objInfo["data"]["image"];
                    return true;
                }
                else
                {
                    message = objInfo["msg"];
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //账号密码登陆验证
        public static string getAuthorization(string logCode, string logPwd, string code, string identity, ref string message)
        {
            try
            {
                Hashtable param = new Hashtable();
                // Credentials go in the query string of a POST whose form parameters are the empty
                // Hashtable. Each value is null-coalesced to "" first because Uri.EscapeDataString
                // throws on null. Escaping turns a password a&b into a%26b so it stays one
                // parameter.
                string result = HttpTool.doHttpPost("/auth/login?username=" + Uri.EscapeDataString(logCode ?? "")
                    + "&password=" + Uri.EscapeDataString(logPwd ?? "")
                    + "&imageCode=" + Uri.EscapeDataString(code ?? "")
                    + "&identity_code=" + Uri.EscapeDataString(identity ?? ""), param);

                Log.data("/auth/login", result);

                //解析访问结果
                JavaScriptSerializer jss = new JavaScriptSerializer();
                dynamic objInfo = jss.Deserialize<dynamic>(result);

                if (objInfo["success"] == true)
                {
                    return objInfo["data"]["token"];
                }
                else
                {
                    // On rejection the server's msg is passed back through message and null is
                    // returned; message is not touched when the login succeeds.
                    message = objInfo["msg"];
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //获取用户及后台功能
        public static dynamic getCurrentUser(string Authorization)
        {
            try
            {
                // A null parameter table is passed together with the caller's Authorization value,
                // such as a token returned by login or getAuthorization.
                string result = HttpTool.doHttpGet("/sys/user/getCurrentUser", null, Authorization);

                // Log entries for this call are tagged /sys/login, not the request path.
                Log.data("/sys/login", result);

                //解析访问结果
                JavaScriptSerializer jss = new JavaScriptSerializer();
                dynamic objInfo = jss.Deserialize<dynamic>(result);

                if (objInfo["success"] == true)
                {
                    // Only data.user is returned; any other fields under data are dropped.
                    return objInfo["data"]["user"];
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region CheckTypeInfoController 获取方案

        /// <summary>
        /// 获取打分表
        /// </summary>
        /// <param name="Token"></param>
        /// <param name="examType">4	同CheckTypeInfo.examType检查类型。
        /// 一：工程类对应按照办法1、办法2 进行检查，检查类型如下：检查类型字典引用textTable:checktypeworktable自动获取examType值。
        /// 1-造价计价依据编制检查，包括：投资估算（1）
        /// 2-施工图设计文件审查：描述内容见CheckTypeInfo表
        /// 二、货物类、服务类招标文件检查	
        /// 1-货物类招标文件检查				
        /// 2-进口机电产品类（含货物）招标文件检查			
        /// 3-服务类招标文件检查</param>
        /// <param name="tenderProjectType">4	引用CheckTypeInfo.tenderProjectType ，检查项目类型如下：
        ///汉语拼音	文字描述
        ///A	工程类-按照住建部第124号令要求进行检查
        ///B	工程类-按照《关于贯彻落实深化工程建设项目审批制度改革要求进一步简化审批 管理的通知》（海建设【2019】20号）进行检查
        ///C	货物类
        ///D	服务类
        ///E	进口机电产品类（含货物）</param>
        /// <param name="tenderProjectClassifyCode">4工程分类编码。二、货物类、服务类、进口机电产品无分类时，传空或0。
        ///一、工程类，TenderProject.classifyCode和EngineeringChargeCalculation. classifyCode 见ClassifyCode表。</param>
        /// <param name="checkType">4	引用CheckTypeInfo.checkType 检查方式：1 形式检查；2 技术检查</param>
        /// <returns></returns>
        public static DataSet getCheckTypeInfo(string Token, string examType, string tenderProjectType, string tenderProjectClassifyCode, string checkType)
        {
            try
            {
                Hashtable param = new Hashtable();
                param.Add("examType", examType);
                param.Add("tenderProjectType", tenderProjectType);
                // A classify code of "0" is sent as an empty string, which matches the documented
                // rule that unclassified goods, service and imported-product checks pass empty or
                // 0. Any other value, null included, goes through unchanged.
                if (tenderProjectClassifyCode == "0")
                {
                    param.Add("tenderProjectClassifyCode", "");
                }
                else
                {
                    param.Add("tenderProjectClassifyCode", tenderProjectClassifyCode);
                }
                param.Add("checkType", checkType);
                string result = HttpTool.doHttpPost("/pm/CheckTypeInfoController/getCheckTypeInfo", param, Token);

                Log.data("/pm/CheckTypeInfoController/getCheckTypeInfo", result);

                //解析访问结果
                JavaScriptSerializer jss = new JavaScriptSerializer();
                dynamic objInfo = jss.Deserialize<dynamic>(result);

                if (objInfo["success"] == true)
                {
                    // The reply's data.checkTypeItems and data.variables arrays each become one
                    // DataTable in the returned DataSet, named "checkTypeItems" and "variables",
                    // in that order.
                    DataSet ds = new DataSet();
                    DataTable dt = new DataTable();
                    dt.TableName = "checkTypeItems";
                    // The first pass collects the union of keys over all objects as columns,
                    // because objects need not share keys. For items [{a:1},{a:2,b:3}] the table
                    // gets columns a and b, and the first row's b stays DBNull.
                    foreach (dynamic map in objInfo["data"]["checkTypeItems"])
                    {
                        foreach (dynamic key in map)
                        {
                            if (!dt.Columns.Contains(key.Key))
                            {
                                // DataColumnCollection.Add with only a name creates a string-typed
                                // column.
                                dt.Columns.Add(key.Key);
                            }
                        }
                    }
                    // The second pass adds one row per object and sets only the keys that object
                    // has.
                    foreach (dynamic map in objInfo["data"]["checkTypeItems"])
                    {
                        DataRow dataRow = dt.NewRow();
                        foreach (dynamic key in map)//此处遍历的是每行中表字段
                        {
                            dataRow[key.Key] = key.Value;
                        }
                        dt.Rows.Add(dataRow);
                    }
                    ds.Tables.Add(dt);


                    // dt is rebound to a new table for variables; the first table stays referenced
                    // by ds.
                    dt = new DataTable();
                    dt.TableName = "variables";

                    // If data.variables is missing, the lookup throws and the whole call rethrows,
                    // even though the checkTypeItems table was already built.
                    foreach (dynamic map in objInfo["data"]["variables"])
                    {
                        foreach (dynamic key in map)
                        {
                            if (!dt.Columns.Contains(key.Key))
                            {
                                dt.Columns.Add(key.Key);
                            }
                        }
                    }
                    foreach (dynamic map in objInfo["data"]["variables"])
                    {
                        DataRow dataRow = dt.NewRow();
                        foreach (dynamic key in map)//此处遍历的是每行中表字段
                        {
                            dataRow[key.Key] = key.Value;
                        }
                        dt.Rows.Add(dataRow);
                    }
                    ds.Tables.Add(dt);

                    return ds;
                }
                else
                {
                    // null is returned only when the server reports success as false; parse and
                    // transport errors are rethrown instead.
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region CalculateController 获取公式
        /// <summary>
        /// 获取公式
        /// </summary>
        /// <param name="Authorization"></param>
        /// <param name="tenderProjectType"></param>
        /// <param name="tenderProjectClassifyCode"></param>
        /// <returns></returns>
        public static DataTable findCalculatec(string Authorization, string tenderProjectType, string tenderProjectClassifyCode)
        {
            try
            {
                Hashtable param = new Hashtable();
                param.Add("tenderProjectType", tenderProjectType);
                param.Add("tenderProjectClassifyCode", tenderProjectClassifyCode);
                // The caller's Authorization token is sent with both filters. Log entries for this
                // call are tagged /review/CalculateController/findCalculatec, not the request
                // path.
                string result = HttpTool.doHttpGet("/review/ReviewController/findCalculatec", param, Authorization);

                Log.data("/review/CalculateController/findCalculatec", result);

                //解析访问结果
                JavaScriptSerializer jss = new JavaScriptSerializer();
                dynamic objInfo = jss.Deserialize<dynamic>(result);

                if (objInfo["success"] == true)
                {
                    // The data value is handed to JsonData.ToDataTabel and its result returned as
                    // the formula list.
                    return JsonData.ToDataTabel(objInfo["data"]);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 获取公式详细
        /// </summary>
        /// <param name="Authorization"></param>
        /// <param name="calculateCode"></param>
        /// <returns></returns>
        public static DataTable getCalculateVariable(string Authorization, string calculateCode)
        {
            try
            {
                Hashtable param = new Hashtable();
                param.Add("calculateCode", calculateCode);
                // calculateCode is sent as the only parameter, and a successful reply goes through
                // the same JsonData.ToDataTabel conversion as findCalculatec.
                string result = HttpTool.doHttpGet("/review/ReviewController/getCalculateVariable", param, Authorization);

                Log.data("/review/CalculateController/getCalculateVariable", result);

                //解析访问结果
                JavaScriptSerializer jss = new JavaScriptSerializer();
                dynamic objInfo = jss.Deserialize<dynamic>(result);

                if (objInfo["success"] == true)
                {
                    return JsonData.ToDataTabel(objInfo["data"]);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region 对象存储 oss/upload 上传文件

        /// <summary>
        /// 上传源文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="bucketName"></param>
        /// <param name="token"></param>
        /// <param name="modelDy"></param>
        /// <returns></returns>
        public static bool Upload(string filePath, string bucketName, string token, ref dynamic modelDy)
        {
            try
            {
                Hashtable param = new Hashtable();
                param.Add("bucketName", bucketName);
                // authType is always sent as "3" alongside the target bucket. The file at filePath
                // is posted with the token by HttpTool.httpClientUpload.
                param.Add("authType", "3");

                string result = HttpTool.httpClientUpload("/oss/api/putfile", filePath, param, token);

                Log.data("/oss/api/putfile", result);
                JavaScriptSerializer jss = new JavaScriptSerializer();
                // The whole parsed reply, not just data, is handed back through modelDy, and
                // success is not checked. The method returns true whenever no exception occurs, so
                // callers must read modelDy["success"] themselves.
                modelDy = jss.Deserialize<dynamic>(result);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 对象存储 oss/download 下载文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileId"></param>
        /// <param name="token"></param>
        public static bool Download(string filePath, string fileId, string token)
        {
            try
            {
                // fileId is appended to the download path, and HttpTool.httpDownload receives
                // filePath and the token. The string it returns is what gets logged and parsed.
                string result = HttpTool.httpDownload("/oss/api/download/" + fileId, filePath, token);

                Log.data("/oss/api/download", result);
                JavaScriptSerializer jss = new JavaScriptSerializer();
                dynamic objInfo = jss.Deserialize<dynamic>(result);
                //解析访问结果
                if (objInfo["success"] == "true")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region 获取印章信息
        /// <summary>
        /// 获取印章信息
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static dynamic getSealInfo(string token)
        {
            try
            {
                Hashtable param = new Hashtable();
                // Seal information is requested with the token and no other parameters. data is
                // returned as a dynamic object, or null when success is false.
                string result = HttpTool.doHttpGet("/sys/ca/getSealInfo", param, token);
                Log.data("/sys/ca/getSealInfo", result);
                JavaScriptSerializer jss = new JavaScriptSerializer();
                dynamic objInfo = jss.Deserialize<dynamic>(result);
                if (objInfo["success"] == true)
                {
                    return objInfo["data"];
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region CA服务器 签名
        /// <summary>
        /// 对PDF印章HASH值签名
        /// </summary>
        /// <param name="token"></param>
        /// <param name="pdfSealHash"></param>
        /// <returns></returns>
        public static string signPdfHash(string token, string pdfSealHash)
        {
            try
            {
                Hashtable param = new Hashtable();
                param.Add("pdfSealHash", pdfSealHash);
                // The hash is posted as the pdfSealHash form field together with the token.
                string result = HttpTool.doHttpPost("/sys/ca/signPdfHash", param, token);
                Log.data("/sys/ca/signPdfHash", result);
                JavaScriptSerializer jss = new JavaScriptSerializer();
                dynamic objInfo = jss.Deserialize<dynamic>(result);
                if (objInfo["success"] == true)
                {
                    // Only the first entry of data.signedBeans is used, and its pkcs7 field is
                    // returned as a string. An empty array or a missing pkcs7 throws, and that
                    // exception is rethrown rather than turned into null.
                    return objInfo["data"]["signedBeans"][0]["pkcs7"].ToString();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region CA服务器 验证
        /// <summary>
        /// 验证签名
        /// </summary>
        /// <param name="token"></param>
        /// <param name="signed"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public static bool verify(string token, string signed, string source)
        {
            try
            {
                Hashtable param = new Hashtable();
                param.Add("signed", signed);
                param.Add("source", source);
                // signed and source are posted as form fields with the token, and only the reply's
                // success flag decides the result.
                string result = HttpTool.doHttpPost("/auth/auxiliary/ca/verify", param, token);
                Log.data("/auth/auxiliary/ca/verify", result);
                JavaScriptSerializer jss = new JavaScriptSerializer();
                dynamic objInfo = jss.Deserialize<dynamic>(result);
                if (objInfo["success"] == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // As in checkLatestVersion, every failure collapses to false, so a network or
                // parse error looks the same to callers as a rejected signature.
                return false;
            }
        }
        #endregion
    }
}
