/*
 * Wraps calls to a remote service that stores bid template records: paged listing, fetching
 * template variables, saving, updating, deleting and marking a record as won. Each method puts its
 * parameters in a Hashtable and sends it through HttpTool with the caller's token. It then logs
 * the raw response with Log.data, deserializes it with JavaScriptSerializer and checks the
 * response's "success" field. The two read methods turn the JSON into a DataSet through
 * JsonData.ToDataSet and return null when success is false. The write methods return false on
 * failure or on any exception, and no state is kept between calls.
 */
using System;
using System.Web.Script.Serialization;
using FennoLix.ErrLog;
using System.Data;
using System.Collections;
using FennoLix.Http;

namespace FennoLix.Interface
{
    public class TempInterface
    {
        /// <summary>
        /// The page number and size go out unchanged as the "current" and "size" strings, and with
        /// no try block any HTTP or parsing exception reaches the caller.
        /// </summary>
        public static DataSet getServiceTemp(string pageNumber, string pageSize, string token) {
            Hashtable data = new Hashtable();
            data.Add("current", pageNumber);
            data.Add("size", pageSize);
            string json = HttpTool.doHttpGet("/pm/TcBidTempinfoController/page", data, token);
            Log.data("/pm/TcBidTempinfoController/page", json);
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // For a JSON object the result is a string-keyed dictionary, so a response without a
            // "success" member makes the indexer below throw.
            dynamic jsonObj = serializer.Deserialize<dynamic>(json);
            //判断微服务返回值
            if (jsonObj["success"])
            {
                // Only the "data" member is converted here, whereas getServiceVariable hands the
                // whole response text to ToDataSet.
                return JsonData.ToDataSet(jsonObj["data"]);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 获取服务模板变量
        /// </summary>
        /// <param name="Token"></param>
        /// <returns></returns>
        public static DataSet getServiceVariable(string Token) {
            try {
                Hashtable data = new Hashtable();
                // The type filter is always "1" and cannot be chosen by the caller.
                data.Add("type", "1");
                string json = HttpTool.doHttpGet("/pm/TemplateController/getAll", data, Token);
                Log.data("/pm/TemplateController/getAll", json);
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                dynamic jsonObj = serializer.Deserialize<dynamic>(json);
                //判断微服务返回值
                if (jsonObj["success"] == true) {
                    // The complete JSON string, envelope included, is converted rather than just
                    // its "data" member.
                    return JsonData.ToDataSet(json);
                }
                else {
                    return null;
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// 插入服务数据
        /// </summary>
        /// <param name="temp"></param>
        /// <returns></returns>
        public static bool insertTempInfo(HDModel.temp.temp_TempInfo temp, string fileId, string enterpriseId, string token) {
            try
            {
                Hashtable data = new Hashtable();
                // Every public property of the model becomes a string parameter, with null values
                // sent as an empty string, so a null property and an empty one look the same to
                // the service.
                foreach (var c in typeof(HDModel.temp.temp_TempInfo).GetProperties()) {
                    if (c.Name == "id")
                    {
                        // The model's own id is sent as "webId", which keeps it apart from the
                        // service-side id.
                        data.Add("webId", c.GetValue(temp, null) == null ? "" : c.GetValue(temp, null).ToString());
                    }
                    else
                    {
                        data.Add(c.Name, c.GetValue(temp, null) == null ? "" : c.GetValue(temp, null).ToString());
                    }
                }
                // Hashtable.Add throws on a duplicate key, so a model property named enterpriseId
                // or fileId would end in the catch and return false, as would a null temp, since
                // GetValue then throws.
                data.Add("enterpriseId", enterpriseId);
                data.Add("fileId", fileId);
                string json = HttpTool.doHttpPost("/pm/TcBidTempinfoController/save", data, token);
                Log.data("/pm/TcBidTempinfoController/save", json);
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                dynamic jsonObj = serializer.Deserialize<dynamic>(json);
                //判断微服务返回值
                if (jsonObj["success"] == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception) { return false; }
        }

        public static bool updateTempInfo(HDModel.temp.temp_TempInfo temp, string fileId, string serviceId, string status, string token) {
            try
            {
                Hashtable data = new Hashtable();
                // With a null temp only "status" and possibly "fileId" are sent, which allows a
                // status-only update.
                if (temp != null) {
                    foreach (var c in typeof(HDModel.temp.temp_TempInfo).GetProperties()) {
                        if (c.Name == "id")
                        {
                            data.Add("webId", c.GetValue(temp, null) == null ? "" : c.GetValue(temp, null).ToString());
                        }
                        else if (c.Name == "serviceId")
                        {
                            // The model's serviceId is sent as "id", and its own id is sent as
                            // "webId", so "id" in this body means the service's record.
                            data.Add("id", c.GetValue(temp, null) == null ? "" : c.GetValue(temp, null).ToString());
                        }
                        else
                        {
                            data.Add(c.Name, c.GetValue(temp, null) == null ? "" : c.GetValue(temp, null).ToString());
                        }
                    }
                }

                data.Add("status", status);
                // A null fileId leaves the key out, but an empty string is still sent.
                if (fileId != null) {
                    data.Add("fileId", fileId);
                }
                // The serviceId argument is also put into the query string as-is, separately from
                // any "id" taken from the model.
                string json = HttpTool.doHttpPut("/pm/TcBidTempinfoController/save?id=" + serviceId, data, token);
                Log.data("/pm/TcBidTempinfoController/save", json);
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                dynamic jsonObj = serializer.Deserialize<dynamic>(json);
                //判断微服务返回值
                if (jsonObj["success"] == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception) { return false; }
        }


        public static bool delleteTempInfo(string serviceId, string isDelete, string token) {
            try
            {
                Hashtable data = new Hashtable();
                // The caller's value is passed through as "isDeleted" and is not checked here.
                data.Add("isDeleted", isDelete);
                // The serviceId becomes part of the URL path without escaping.
                string json = HttpTool.doHttpDelete("/pm/TcBidTempinfoController/delete/" + serviceId, data, token);
                Log.data("/pm/TcBidTempinfoController/delete", json);
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                dynamic jsonObj = serializer.Deserialize<dynamic>(json);
                //判断微服务返回值
                if (jsonObj["success"] == true)
                {
                    return true;
                }
                else {
                    return false;
                }
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// 更新服务中标状态
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static bool updataTcBidTemp(string serviceId, string token) {
            try
            {
                Hashtable data = new Hashtable();
                // Only the service-side id is sent, and the PUT body carries no other field.
                data.Add("id", serviceId);
                string json = HttpTool.doHttpPut("/pm/TcBidTempinfoController/updataTcBidTemp", data, token);
                Log.data("/pm/TcBidTempinfoController/updataTcBidTemp", json);
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                dynamic jsonObj = serializer.Deserialize<dynamic>(json);
                //判断微服务返回值
                if (jsonObj["success"] == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception) { return false; }

        }

    }
}
