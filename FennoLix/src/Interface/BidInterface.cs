/*
 * Wraps the client's bid-section HTTP endpoints. Each public static method packs its arguments
 * into a Hashtable query map or a hand-built JSON body, calls HttpTool with the caller's token,
 * logs the raw reply through Log.data and parses it with JavaScriptSerializer. Every reply is read
 * as a JSON object with a success flag. On success the data field becomes a DataSet, DataTable,
 * bid_SectionInfo or status result; otherwise the method returns null or false. The methods share
 * no state and need no call order beyond a valid token.
 */
using FennoLix.ErrLog;
using EvriRen.bidding;
using FennoLix.Http;

using System;
using System.Collections;
using System.Data;
using System.Reflection;
using System.Web.Script.Serialization;

/// <summary>
/// 标段接口方法实现
/// </summary>
namespace FennoLix.Interface
{
    /// <summary>
    /// Every member is static, so callers use the class without creating an instance.
    /// </summary>
    public class BidInterface
    {
        /// <summary>
        /// 读取标段列表
        /// </summary>
        public static DataSet getSectionList(String token, int pageNumber, int pageSize, string bidSectionCode, string bidSectionName)
        {
            try
            {
                // current and size are always sent. Each filter is added only when it is non-null,
                // so an empty string is still sent as a filter while null leaves it out.
                Hashtable map = new Hashtable();
                map.Add("current", pageNumber);
                map.Add("size", pageSize);
                if (bidSectionCode != null)
                {
                    map.Add("bidSectionCode", bidSectionCode);
                }
                if (bidSectionName != null)
                {
                    map.Add("bidSectionName", bidSectionName);
                }
                String data = HttpTool.doHttpGet("/pm/BidSectionController/client/page", map, token);
                Log.data("/pm/BidSectionController/client/page", data);
                JavaScriptSerializer jss = new JavaScriptSerializer();
                dynamic obj = jss.Deserialize<Object>(data);
                // The success value is used directly as a condition. A reply with no success key,
                // or a non-boolean one, throws here and ends in the catch, which returns null.
                if (obj["success"])
                {
                    return JsonData.ToDataSet(obj["data"]);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                // Any failure, whether from the network, parsing or conversion, reaches the caller
                // only as null, the same value as success=false.
                return null;
            }
        }
        /// <summary>
        /// 获取标段信息
        /// </summary>
        /// <param name="Token"></param>
        /// <param name="bidSectionId"></param>
        /// <param name="examType">检查类型，资审传1，开标传2</param>
        /// <returns></returns>
        public static bid_SectionInfo getSectionModel(String Token, String bidSectionId, String examType)
        {
            try
            {
                Hashtable map = new Hashtable();
                map.Add("id", bidSectionId);
                map.Add("examType", examType);
                String data = HttpTool.doHttpGet("/pm/BidSectionController/client/get", map, Token);
                Log.data("/pm/BidSectionController/client/get", data);
                JavaScriptSerializer jss = new JavaScriptSerializer();
                dynamic obj = jss.Deserialize<Object>(data);
                if (obj["success"] == true)
                {
                    obj = obj["data"];
                    bid_SectionInfo model = new bid_SectionInfo();
                    // Each public property of bid_SectionInfo is filled by name from the data
                    // object, with values converted by ToString. A null or absent field becomes an
                    // empty string, so no property is left null. For example, data {"id":5} sets
                    // id to "5" and every other property to "". Because values are set as strings,
                    // a non-string property makes SetValue throw, and the catch returns null.
                    foreach (PropertyInfo p in model.GetType().GetProperties())
                    {
                        if (obj.ContainsKey(p.Name))
                        {
                            p.SetValue(model, (obj[p.Name] == null) ? "" : obj[p.Name].ToString(), null);
                        }
                        else
                        {
                            p.SetValue(model, "", null);
                        }
                    }
                    return model;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }
        /// <summary>
        /// 读取标段对应的模板列表
        /// </summary>
        public static DataSet getTempList(String Token, int pageNumber, int pageSize, string projectType, string examType, string checkType, string bidType, string bidderPriceType)
        {
            try
            {
                Hashtable map = new Hashtable();
                map.Add("current", pageNumber);
                map.Add("size", pageSize);
                map.Add("projectType", projectType);
                map.Add("examType", examType);
                map.Add("checkType", checkType);
                // bidderPriceType is sent only for examType "2" (opening). projectType, examType
                // and checkType are added even when null.
                if (examType == "2")//开标
                {
                    map.Add("bidderPriceType", bidderPriceType);
                }
                String data = HttpTool.doHttpGet("/pm/TcBidTempinfoController/enterpriseTempinfos/page", map, Token);
                Log.data("pm/TcBidTempinfoController/enterpriseTempinfos/page", data);
                JavaScriptSerializer jss = new JavaScriptSerializer();
                dynamic obj = jss.Deserialize<Object>(data);
                if (obj["success"])
                {
                    return JsonData.ToDataSet(obj["data"]);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                // Unlike getSectionList and getSectionModel, exceptions here propagate to the
                // caller instead of becoming null.
                throw e;
            }
        }

        /// <summary>
        /// 获取编制的术语和值
        /// </summary>
        public static DataTable getAllAndValue(String Token, string bidSectionId, string examType, string isSystem)
        {
            try
            {
                Hashtable map = new Hashtable();
                map.Add("bidSectionId", bidSectionId);
                map.Add("examType", examType);
                // The isSystem argument is sent under the query key type.
                map.Add("type", isSystem);
                String data = HttpTool.doHttpGet("/pm/TemplateController/getAllAndValue", map, Token);
                Log.data("/pm/TemplateController/getAllAndValue", data);
                JavaScriptSerializer jss = new JavaScriptSerializer();
                dynamic obj = jss.Deserialize<Object>(data);
                if (obj["success"] == true)
                {
                    obj = obj["data"];
                    // The data object is flattened into a single-row DataTable.
                    return JsonData.ToDataTabelOneRow(obj);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 查询已上传招标文件，判断是否重复上传
        /// </summary>
        public static bool findDocStatus(String Token, string bidSectionId, string examType, ref string message)
        {
            try
            {
                Hashtable map = new Hashtable();
                map.Add("bidSectionId", bidSectionId);
                map.Add("examType", examType);
                String data = HttpTool.doHttpGet("/bidding/DocController/findDocStatus", map, Token);
                Log.data("/bidding/DocController/findDocStatus", data);
                JavaScriptSerializer jss = new JavaScriptSerializer();
                dynamic obj = jss.Deserialize<Object>(data);
                if (obj["success"] == true)
                {
                    // Status codes 1 and 2 return true, meaning another upload is blocked; any
                    // other code returns false. In both cases the code is passed back as text
                    // through message, so data 2 gives message "2" and true.
                    if (obj["data"] == 1 || obj["data"] == 2)
                    {
                        message = obj["data"].ToString();
                        return true;//只有招标文件或文件正上传中禁止上传
                    }
                    else
                    {
                        message = obj["data"].ToString();
                        return false;
                    }
                }
                else
                {
                    // Here message holds the server's msg text rather than a code, so a false
                    // result alone does not tell a status code from an error text.
                    message = obj["msg"];
                    return false;
                }
            }
            catch (Exception e)
            {
                // On any exception, message gets this fixed text and the method returns false.
                message = "招标文件状态查询异常！";
                return false;
            }
        }


        /// <summary>
        /// 上传文件完成之后，回调记录
        /// </summary>
        /// <param name="Token">用户授权字符串</param>
        /// <param name="bidSectionId">标段id</param>
        /// <param name="examType">检查类型：1资格审查2开标</param>
        /// <param name="size">文件大小</param>
        /// <param name="fileName">文件名</param>
        /// <param name="caCode">UKEY 产品类型</param>
        /// <param name="caConfirmCode">UKEY 证书认证流水</param>
        /// <param name="caDn">出证人</param>
        /// <returns></returns>
        public static bool uploadBidFile(String Token, string bidSectionId, string examType, string size, string fileName, string fileId, string md5Code, string caCode, string caConfirmCode, string caDn, ref string message)
        {
            try
            {
                //参数组装
                String param = "{\"bidSectionId\":" + bidSectionId + ",\"examType\":" + examType + ",";
                // The body is built by concatenation. bidSectionId, examType, size and fileId are
                // inserted raw as JSON literals, while the text fields go through JsonString so
                // they arrive quoted and escaped.
                param = param + "\"caCode\":" + JsonString(caCode) + ",";
                param = param + "\"caConfirmCode\":" + JsonString(caConfirmCode) + ",";
                param = param + "\"caDn\":" + JsonString(caDn) + ",";
                // This nested object stays open until the final "}}", which closes it and the
                // outer object together.
                param += "\"projectAttachmentFile\":{\"attachmentSetCode\":\"TENDER_FILE\",";
                // Only examType "1" marks the attachment as a qualification file. Every other
                // value, not just "2", labels it a tender file.
                if (examType == "1")
                { //资格审查文件类型
                    param += "\"name\":\"资审文件\",";
                    param += "\"type\":\"zswj\",";
                }
                else
                { //开标文件类型
                    param += "\"name\":\"招标文件\",";
                    param += "\"type\":\"zbwj\",";
                }
                param = param + "\"size\":" + size + ",";
                param = param + "\"fileName\":" + JsonString(fileName) + ",";
                param = param + "\"fileId\":" + fileId + ",";
                param = param + "\"md5Code\":" + JsonString(md5Code);
                param += "}}";
                // The body is sent with HTTP PATCH to clientUpload, while the log entry below
                // records the path as upload.
                String data = HttpTool.doHttpPatch("/bidding/DocController/clientUpload", param, Token);
                Log.data("/bidding/DocController/upload", data);
                JavaScriptSerializer jss = new JavaScriptSerializer();
                dynamic obj = jss.Deserialize<Object>(data);
                if (obj["success"] == true)
                {
                    return true;
                }
                else
                {
                    // message is assigned only on failure. On success it keeps whatever value the
                    // caller passed in.
                    message = obj["msg"];
                    return false;
                }
            }
            catch (Exception e)
            {
                message = "文件上传异常！";
                return false;
            }
        }

        /// <summary>
        /// Serializing a string this way yields a quoted, escaped JSON string literal. A null value
        /// is first replaced by the empty string, so the field is never JSON null.
        /// </summary>
        private static string JsonString(string value)
        {
            return new JavaScriptSerializer().Serialize(value ?? "");
        }

    }
}
