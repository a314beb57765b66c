/*
 * Wraps the KMS agent protocol for one device as typed calls for directory browsing, indexing
 * setup and status, indexing formats and methods, search, and file downloads. Each public query
 * builds a KMS opcode object and sends it through CallApi, which wraps it in a KmsRequest for the
 * stored device, serializes it, calls the agent transaction and returns the raw XML reply. A
 * private parser then walks that reply under kms_response and the opcode's own element, and turns
 * the nodes into model objects. Downloads bypass CallApi and stream through a KMSClient kept in a
 * field, so DownloadCancel can stop the last download started on this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using AppFramework.Utils;
using BelsaLor.Api.Agent.Model;
using BelsaLor.Api.Agent.Request;
using BelsaLor.Api.Was.Model;
using BelsaLor.Enums;
using BelsaLor.Env;
using BelsaLor.Model;
using BelsaLor.Utils;
using log4net;
using KMSCC;
using KMSCC.Network;

namespace BelsaLor.Api.Agent
{
    public class AgentApi
    {
        /// <summary>
        /// Root element of every reply. Each parser begins its XPath with it, followed by the
        /// opcode element and the child it wants.
        /// </summary>
        private const string XmlElementKmsResponse = "kms_response";

        // 디렉토리 정보 요청 응답 노드
        private const string OpCodeGetDirectoryInfo = "kms_getdirectoryinfo";
        // 리빙볼륨 요청
        private const string OpCodeGetIndexingDiskDrives = "kms_getindexingdiskdrives"; 
        // 색인 폴더 요청 응답 노드
        private const string OpCodeGetIndexingFolders = "kms_getindexingfolders";
        // 색인 폴더 설정 응답 노드
        private const string OpCodeSetIndexingFolders = "kms_setindexingfolders";
        // 색인 설정 응답 노드
        private const string OpCodeSetIndexing = "kms_setindexing";
        // 색인 현황 응답 노드
        private const string OpCodeReportIndexingInfo = "kms_reportindexinginfo";
        // 색인 포멧 요청 응답 노드
        private const string OpCodeGetIndexingFormat = "kms_getindexingformat";
        // 색인 포멧 설정 응답 노드
        private const string OpCodeSetIndexingFormat = "kms_setindexingformat";

        // 검색 응답 노드
        private const string OpCodeSearch = "kms_search";

        /// <summary>
        /// One logger for the class. CallApi writes each request and reply to it at debug level,
        /// and the parsers write caught exceptions to it.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Device that every request is built for. CallApi and the download methods pass it to
        /// KmsRequest, and several queries also take their DeviceKey or HostKey from it.
        /// </summary>
        private readonly DeviceInfoData _deviceInfo;

        /// <summary>
        /// Only the download methods set this field. DownloadCancel reads it, so it stays null
        /// until a download has started on this instance.
        /// </summary>
        private KMSClient _kmsClient;

        public AgentApi(DeviceInfoData deviceInfo)
        {
            _deviceInfo = deviceInfo;
        }

        /// <summary>
        /// Sends one opcode and returns the reply text. The opcode goes into a new KmsRequest for
        /// _deviceInfo, the whole request is serialized, and the string goes to CallTransaction
        /// under the opcode's own OpCodeName. Both the request and the reply are logged at debug
        /// level. Every query in the class goes through here, and the setter methods ignore the
        /// returned reply.
        /// </summary>
        private string CallApi<T>(T data) where T : KmsOpCode
        {
            var agent = GetAgent();
            var req = new KmsRequest<T>(_deviceInfo);

            req.OpCode = data;
            var reqMessage = req.Serialize();
            LogUtil.Debug(Logger, reqMessage);

            var strRes = agent.CallTransaction(req.OpCode.OpCodeName, reqMessage);
            LogUtil.Debug(Logger, strRes);

            return strRes;
        }

        private KMSClient GetAgent()
        {
            // Every call fetches a client from AgentHelper for the stored device, with false as
            // the second argument. No client is cached here for normal queries.
            return AgentHelper.GetAgent(_deviceInfo, false);
        }

        /// <summary>
        /// 디렉토리 정보 가져오기
        /// </summary>
        /// <param name="directoryPath"> 요청 Decorated Path </param>
        public DirectoryInfoData GetDirectoryInfo(string directoryPath)
        {
            // The path goes to the agent unchanged. The reply is parsed into the current path, the
            // parent path and a sorted list of child items.
            var query = new KmsGetDirectoryInfo {DirectoryPath = directoryPath};
            var xml = CallApi(query);

            return ParsingDirectoryInfoData(xml);
        }

        /// <summary>
        /// 디렉토리 정보 가져오기
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private DirectoryInfoData ParsingDirectoryInfoData(string xml)
        {
            var data = new DirectoryInfoData();
            var itemList = new List<DirectoryItemData>();
            var xmlDoc = new XmlDocument();
            // Clearing XmlResolver stops LoadXml from resolving external resources named in the
            // reply. Every parser in the class does the same before loading.
            xmlDoc.XmlResolver = null;

            xmlDoc.LoadXml(xml);

            // Selects every item element under kms_response/kms_getdirectoryinfo. The currentpath
            // and parentpath nodes come from the same parent.
            var nl = xmlDoc.SelectNodes(string.Format("{0}/{1}/{2}", XmlElementKmsResponse, OpCodeGetDirectoryInfo, "item"));
            var nlCurrentPath = xmlDoc.SelectSingleNode(string.Format("{0}/{1}/{2}", XmlElementKmsResponse, OpCodeGetDirectoryInfo, "currentpath"));
            var nlParentPath = xmlDoc.SelectSingleNode(string.Format("{0}/{1}/{2}", XmlElementKmsResponse, OpCodeGetDirectoryInfo, "parentpath"));
            
            // A missing currentpath becomes an empty string. A missing parentpath stays null, so
            // callers can tell a top-level listing apart from one with an empty parent.
            data.CurrentPath = (nlCurrentPath == null) ? "" : nlCurrentPath.InnerText;
            data.ParentPath = (nlParentPath == null) ? null : nlParentPath.InnerText; // 본체 -> "" or = null;
                        
            foreach (XmlNode node in nl)
            {
                var item = new DirectoryItemData();
                // path, type and name are required on every item. If any one is absent,
                // SelectSingleNode returns null and InnerText throws out of the whole method.
                var path = node.SelectSingleNode("path").InnerText;
                var typeString = node.SelectSingleNode("type").InnerText;

                // The type code picks the item kind. "V" is a volume, "D" is a directory, and any
                // other code is a file.
                if (typeString.Equals("V"))
                {
                    item.ItemType = DirectoryDataType.Volume;
                    // RemoveableVolume 
                    if (!node.SelectSingleNode("drivetype").InnerText.Equals("Fixed")) continue;
                }
                else if (typeString.Equals("D"))
                {
                    item.ItemType = DirectoryDataType.Directory;
                }
                else
                {
                    item.ItemType = DirectoryDataType.File;
                    // Only file items read ext, length and modifiedtime. Length must parse as a
                    // 64-bit integer, and the time text goes through DateUtil.LongToDatetime.
                    item.Extension = node.SelectSingleNode("ext").InnerText;
                    item.Length = Convert.ToInt64(node.SelectSingleNode("length").InnerText);
                    item.ModifiedTime = DateUtil.LongToDatetime(node.SelectSingleNode("modifiedtime").InnerText);
                }

                item.Path = path;
                item.Name = node.SelectSingleNode("name").InnerText;

                itemList.Add(item);

            }

            // List.Sort uses the default comparer of DirectoryItemData, so that type decides the
            // order shown to callers.
            itemList.Sort();

            data.Items = itemList;

            return data;

        }

        /// <summary>
        /// 리빙 볼륨 가져오기
        /// 
        /// 리빙볼륨 파싱, KMS<-> UI 형식 안맞아서 공용 데이터 없이 그냥 씀
        /// </summary>
        
        public DirectoryInfoData GetIndexingVolume()
        {
            // The target is fixed to "pc" and the key comes from the stored device. The reply is
            // read by ParsingVolumeData, not by the directory parser.
            var query = new KmsGetIndexingDiskDrives {Target = "pc", DeviceKey = _deviceInfo.DeviceKey};
            var xml = CallApi(query);

            return ParsingVolumeData(xml);
        }

        /// <summary>
        /// Living volume 가져오기
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private DirectoryInfoData ParsingVolumeData(string xml)
        {
            var data = new DirectoryInfoData();
            var xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xml);

            // Each diskdrive element under kms_getindexingdiskdrives becomes one entry. The
            // element's own text is the drive.
            var nl = xmlDoc.SelectNodes(string.Format("{0}/{1}/{2}", XmlElementKmsResponse, OpCodeGetIndexingDiskDrives, "diskdrive"));
            // A volume list is treated as a root listing: empty current path and null parent, the
            // same values the directory parser gives when both nodes are missing.
            data.CurrentPath = "";
            data.ParentPath = null;
                        
            // Each drive text is passed through NormalizePath and becomes the item's Name with
            // type Volume. Path, extension and length stay at their defaults, and the list keeps
            // reply order without sorting.
            var itemList = nl.Cast<XmlNode>()
                .Select(node => new DirectoryItemData
                {
                    Name = node.InnerText.NormalizePath(),
                    ItemType = DirectoryDataType.Volume
                })
                .ToList();

            data.Items = itemList;

            return data;
        }

        /// <summary>
        /// 색인 폴더 목록 가져오기
        /// </summary>
        /// <returns></returns>
        public List<string> GetIndexingFolderList()
        {
            // The folder list is requested for the stored device's key, with a target that
            // SearchUtil works out from the device.
            var query = new KmsGetIndexingFolders
            {
                DeviceKey = _deviceInfo.DeviceKey,
                Target = SearchUtil.GetSearchTarget(_deviceInfo)
            };

            var xml = CallApi(query);

            return ParsingIndexingFoldersList(xml);
        }

        /// <summary>
        /// 색인 폴더 목록 가져오기
        /// </summary>
        private List<string> ParsingIndexingFoldersList(string xml)
        {
            var list = new List<string>();

            // A null reply yields an empty list instead of a parse error.
            if (xml == null)
            {
                return list;
            }

            var xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xml);

            // Each folder element under kms_getindexingfolders holds one folder path as its text.
            var nl = xmlDoc.SelectNodes(string.Format("{0}/{1}/{2}", XmlElementKmsResponse, OpCodeGetIndexingFolders, "folder"));

            if (nl == null && nl.Count <= 0)
            {
                return list;
            }

            // Keeps the inner text of each folder node, skipping empty or whitespace-only values.
            // For example, folders "C:\a", " " and "D:\b" give the list ["C:\a", "D:\b"].
            list.AddRange(from XmlNode node in nl select node.InnerText into folder where !string.IsNullOrWhiteSpace(folder) select folder);
            return list;
        }

        /// <summary>
        /// 색인 현황 정보 가져오기
        /// </summary>
        public List<DeviceIndexingStatusData> GetIndexingStatus()
        {
            // The status request carries no fields. The reply can describe several devices, one
            // indexinginfo node each.
            var query = new KmsReportIndexingInfo();
            var xml = CallApi(query);

            return ParsingDeviceIndexingStatusData(xml);
        }

        /// <summary>
        /// 색인 현황 정보 가져오기
        /// </summary>
        private List<DeviceIndexingStatusData> ParsingDeviceIndexingStatusData(string xml)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            xmlDoc.LoadXml(xml);

            // Reads every indexinginfo node under kms_reportindexinginfo. Each one is turned into
            // a DeviceIndexingStatusData inside its own try block.
            var nl = xmlDoc.SelectNodes(string.Format("{0}/{1}/{2}", XmlElementKmsResponse, OpCodeReportIndexingInfo, "indexinginfo"));

            if (nl == null)
            {
                return null;
            }

            var list = new List<DeviceIndexingStatusData>();

            foreach (XmlNode node in nl)
            {
                // Each node is parsed inside its own try block. A missing child, a number that
                // fails to parse, an unknown status string or a failed map lookup logs the error
                // and skips only that node.
                try
                {
                    var target = node.SelectSingleNode("target").InnerText;
                    var deviceKey = node.SelectSingleNode("devicekey").InnerText;
                    var entryCount = Convert.ToInt64(node.SelectSingleNode("entrycount").InnerText);
                    var totalCount = Convert.ToInt64(node.SelectSingleNode("totalcount").InnerText);
                    var statusString = node.SelectSingleNode("status").InnerText;
                    // The element is named proccount and fills ProcCount.
                    var progCount = Convert.ToInt64(node.SelectSingleNode("proccount").InnerText);
                    var lastIndexingDatetime = DateUtil.LongToDatetime(node.SelectSingleNode("lastindexingtime").InnerText);
                    var nextIndexingDatetime = DateUtil.LongToDatetime(node.SelectSingleNode("nextindexingtime").InnerText);
                    var bulkRepeatPeriod = Convert.ToInt32(node.SelectSingleNode("bulkrepeatperiod").InnerText);
                    var bulkStartTime = Convert.ToInt32(node.SelectSingleNode("bulkstarttime").InnerText);

                    // Joins the reply to shared state. The device key finds the device, the
                    // device's HostKey finds the host, and the host's HostKey finds the device
                    // entry for the host. Without the first or the last entry the node is skipped.
                    var deviceInfo = SharedData.Instance.DeviceInfoDataMap[deviceKey];

                    // host deviceInfo가 없기 때문에 SKIP
                    if (deviceInfo == null)
                    {
                        continue;
                    }

                    var hostInfo = SharedData.Instance.HostInfoDataMap[deviceInfo.HostKey];

                    // Device Name => HostDeviceInfo의 Name으로, target name => Device Name
                    var hostDeviceInfo = SharedData.Instance.DeviceInfoDataMap[hostInfo.HostKey];

                    // hostDeviceInfo가 없기 때문에 SKIP
                    if (hostDeviceInfo == null)
                    {
                        continue;
                    }

                    // Name holds the host device's name and TargetName holds the reported device's
                    // name. Host and Tag both point to the same host object.
                    var status = new DeviceIndexingStatusData
                    {
                        Name = hostDeviceInfo.DeviceName,
                        Target = target,
                        TargetName = deviceInfo.DeviceName,
                        EntryCount = entryCount,
                        TotalCount = totalCount,
                        ProcCount = progCount,
                        Status = GetIndexingStatus(statusString),
                        LastIndexingTime = lastIndexingDatetime,
                        NextIndexingTime = nextIndexingDatetime,
                        BulkRepeatPeriod = bulkRepeatPeriod,
                        BulkStartTime = bulkStartTime,
                        Host = hostInfo,
                        Tag = hostInfo
                    };

                    list.Add(status);
                }
                catch (Exception e)
                {
                    LogUtil.Error(Logger, e.Message, e);
                }
            }

            // Sorted with the default comparer of DeviceIndexingStatusData after all nodes are
            // processed.
            list.Sort();

            return list;
        }

        /// <summary>
        /// 색인 포멧 정보 가져오기
        /// </summary>
        public IndexingFormatData GetIndexingFormat()
        {
            var query = new KmsGetIndexingFormat();
            var xml = CallApi(query);
            // Returns null when the reply cannot be fully parsed, because
            // ParsingIndexingFormatData catches every exception.
            return ParsingIndexingFormatData(xml);
        }

        /// <summary>
        /// 색인 포멧 정보 가져오기
        /// </summary>
        private IndexingFormatData ParsingIndexingFormatData(string xml)
        {
            // Stays null unless every step in the try block succeeds. Any failure is logged, and
            // the method then returns null rather than partial data.
            IndexingFormatData data = null;

            try
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;

                xmlDoc.LoadXml(xml);

                var indexingPath = string.Format("{0}/{1}/{2}", XmlElementKmsResponse, OpCodeGetIndexingFormat, "indexing");
                var searchPath = string.Format("{0}/{1}/{2}", XmlElementKmsResponse, OpCodeGetIndexingFormat, "search");
                var intersectPath = string.Format("{0}/{1}/{2}", XmlElementKmsResponse, OpCodeGetIndexingFormat, "intersect");
                // The indexing, search and intersect sections each hold categories and extension
                // lists. categoryinfo instead maps each category name to its extensions.
                var categoryInfoPath = string.Format("{0}/{1}/{2}/{3}", XmlElementKmsResponse, OpCodeGetIndexingFormat, "categoryinfo", "category");

                var indexingNode = xmlDoc.SelectSingleNode(indexingPath);
                var searchNode = xmlDoc.SelectSingleNode(searchPath);
                var intersectNode = xmlDoc.SelectSingleNode(intersectPath);
                var categoryInfoNode = xmlDoc.SelectNodes(categoryInfoPath);

                // ParseIndexingCategoryData calls SelectNodes on the node it is given. A missing
                // section therefore throws, which makes the whole result null.
                var indexingData = ParseIndexingCategoryData(indexingNode);
                var searchData = ParseIndexingCategoryData(searchNode);
                var intersectData = ParseIndexingCategoryData(intersectNode);

                var categoryInfo = new Dictionary<IndexingCategory, List<string>>();

                foreach (XmlNode node in categoryInfoNode)
                {
                    var categoryName = XmlUtil.GetSingleNodeStringData(node, "name", "");

                    var extensionList = new List<string>();

                    var nl = node.SelectNodes("extension");

                    foreach (XmlNode n in nl)
                    {
                        extensionList.Add(n.InnerText);
                    }

                    // The category name must match an IndexingCategory member exactly, since
                    // Enum.Parse is called without ignoreCase. Dictionary.Add throws on a repeated
                    // name, so a duplicate category also makes the whole result null.
                    categoryInfo.Add((IndexingCategory)Enum.Parse(typeof(IndexingCategory), categoryName), extensionList);
                }

                data = new IndexingFormatData
                {
                    Indexing = indexingData,
                    Search = searchData,
                    Intersect = intersectData,
                    CategoryInfo = categoryInfo
                };
            }
            catch (Exception e)
            {
                LogUtil.Error(Logger, e.Message, e);
            }

            return data;

        }

        /// <summary>
        /// 색인 포멧 설정하기
        /// 
        /// KMSCC 버전업 이후 Indexing, Search 된 같음
        /// </summary>
        public void SetIndexingFormat(IndexingTargetData data)
        {
            // The target flags become category names in a fixed order. For example, Document and
            // Zip set alone give ["document", "zip"].
            var indexing = new KmsSetIndexingFormat.IndexingFormat();
            var categories = new KmsSetIndexingFormat.CategoryList();

            if (data.Document) categories.Category.Add("document");
            if (data.Image) categories.Category.Add("image");
            if (data.Music) categories.Category.Add("music");
            if (data.Video) categories.Category.Add("video");
            if (data.Code) categories.Category.Add("code");
            if (data.Zip) categories.Category.Add("zip");

            indexing.Categories = categories;
            indexing.AddExtensions = new KmsSetIndexingFormat.AddExtensionList();
            // The extra extensions are passed as the list object itself from the input data.
            indexing.AddExtensions.Extensions = data.EtcExtensionList;

            // One IndexingFormat object is assigned to both Indexing and Search, so both sections
            // of the request always carry the same categories and extensions.
            var query = new KmsSetIndexingFormat
            {
                Indexing = indexing,
                Search = indexing
            };

            // 쿼리 요청
            CallApi(query);
        }

        /// <summary>
        /// 색인 폴더 목록 설정하기
        /// </summary>
        /// <returns></returns>
        public void SetIndexingFolderList(List<string> folderList)
        {
            // Replaces the folder list for the stored device. The target is worked out the same
            // way as in GetIndexingFolderList, so a folder list read there can be edited and sent
            // back here.
            var query = new KmsSetIndexingFolders
            {
                Target = SearchUtil.GetSearchTarget(_deviceInfo),
                DeviceKey = _deviceInfo.DeviceKey,
                Folder = folderList
            };

            CallApi(query);
        }

        /// <summary>
        /// 색인 하기
        /// </summary>
        public void SetInitializeIndexing()
        {
            // Target "all" with command "create". DeviceKey takes the device's HostKey here, not
            // its DeviceKey.
            var query = new KmsSetIndexing
            {
                Target = "all",
                DeviceKey = _deviceInfo.HostKey,
                Command = "create"
            };

            CallApi(query);
        }

        /// <summary>
        /// Outlook색인 수동요청 (기존 모든 색인 API를 이용하여 색인된 outlook이 수동으로 색인되지 않음.)
        /// </summary>
        public void SetOutlookIndexing()
        {
            // Same opcode as SetInitializeIndexing, but with target "pc" and command
            // "forceupdate", again keyed by the HostKey.
            var query = new KmsSetIndexing
            {
                Target = "pc",
                DeviceKey = _deviceInfo.HostKey,
                Command = "forceupdate"
            };

            CallApi(query);
        }

        /// <summary>
        /// 색인 방식 정보 가져오기
        /// </summary>
        public IndexingMethodData GetIndexingMethod()
        {
            // Returns null if the reply cannot be parsed. The error is logged by
            // ParseIndexingMethodData.
            var query = new KmsGetIndexingMethod();
            var xml = CallApi(query);

            return ParseIndexingMethodData(xml);
        }

        /// <summary>
        /// 색인 방식 정보 파싱
        /// </summary>
        private IndexingMethodData ParseIndexingMethodData(string xml)
        {
            try
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;

                xmlDoc.LoadXml(xml);

                // The opcode element name is written inline here instead of coming from one of the
                // constants. Both the indexingmethod and indexingtime nodes must exist.
                var indexingMethodNode = xmlDoc.SelectSingleNode(string.Format("{0}/{1}/{2}", XmlElementKmsResponse, "kms_get_indexingmethod", "indexingmethod"));
                var indexingTimeNode = xmlDoc.SelectSingleNode(string.Format("{0}/{1}/{2}", XmlElementKmsResponse, "kms_get_indexingmethod", "indexingtime"));

                // Both values are parsed ignoring case, so the lowercase text that
                // SetIndexingMethod sends is read back correctly.
                var indexingMethodType = (IndexingMethodType)Enum.Parse(typeof(IndexingMethodType), indexingMethodNode.InnerText, true);
                var indexingTime = (IndexingTimeType)Enum.Parse(typeof(IndexingTimeType), indexingTimeNode.InnerText, true);

                // A missing node or an unknown enum name throws inside the try block, which leads
                // to the null return below.
                return new IndexingMethodData
                {
                    IndexingMethod = indexingMethodType,
                    IndexingTime = indexingTime
                };
            }
            catch (Exception e)
            {
                LogUtil.Error(Logger, e.Message, e);
            }

            return null;
        }

        /// <summary>
        /// 색인 방식 수정
        /// </summary>
        public void SetIndexingMethod(IndexingMethodType indexingMethodType, IndexingTimeType indexingTimeType)
        {
            // Enum names are sent lowercased. For example, a member named Abc goes out as "abc".
            var query = new KmsSetIndexingMethod
            {
                IndexingMethod = indexingMethodType.ToString().ToLower(),
                IndexingTime = indexingTimeType.ToString().ToLower()
            };

            CallApi(query);
        }

        /// <summary>
        /// Turns one format section into lists. Category text is parsed into IndexingCategory with
        /// case-sensitive matching. The removeextensions and addextensions children are kept as
        /// plain strings. Empty node lists give empty lists, but a null node throws.
        /// </summary>
        private static IndexingFormatCategoryData ParseIndexingCategoryData(XmlNode node)
        {
            var categoryPath = string.Format("{0}/{1}", "categories", "category");
            var removeExtensionPath = string.Format("{0}/{1}", "removeextensions", "extension");
            var addExtensionPath = string.Format("{0}/{1}", "addextensions", "extension");

            var categoryNodeList = node.SelectNodes(categoryPath);
            var removeExtensionNodeList = node.SelectNodes(removeExtensionPath);
            var addExtensionNodeList = node.SelectNodes(addExtensionPath);

            var categoryList = categoryNodeList.Cast<XmlNode>().Select(categoryNode => (IndexingCategory)Enum.Parse(typeof(IndexingCategory), categoryNode.InnerText)).ToList();

            var removeExtensionList = removeExtensionNodeList.Cast<XmlNode>().Select(extensionNode => extensionNode.InnerText).ToList();

            var addExtensionList = addExtensionNodeList.Cast<XmlNode>().Select(extensionNode => extensionNode.InnerText).ToList();
            
            var data = new IndexingFormatCategoryData
            {
                Category = categoryList,
                RemoveExtensions = removeExtensionList,
                AddExtensions = addExtensionList
            };

            return data;
        }

        /// <summary>
        /// Maps a status string to IndexingStatus by exact, case-sensitive comparison against
        /// "done", "ready", "expired" and "indexing". Any other value, including "Done", throws. A
        /// null status throws NullReferenceException at the first Equals.
        /// </summary>
        public static IndexingStatus GetIndexingStatus(string status)
        {
            if (status.Equals("done"))
            {
                return IndexingStatus.Done;
            }

            if (status.Equals("ready"))
            {
                return IndexingStatus.Ready;
            }

            if (status.Equals("expired"))
            {
                return IndexingStatus.Expired;
            }

            if (status.Equals("indexing"))
            {
                return IndexingStatus.Indexing;
            }

            throw new Exception("Invalid Indexing Status");
        }

        /// <summary>
        /// Logs each search parameter at info level, then builds a KmsSearch and sends it through
        /// the overload below. device is dereferenced for its name and key, so it must not be null.
        /// </summary>
        public List<SearchResultData> Search(
            string keyword,
            DeviceInfoData device,
            string range,
            string sort,
            string startDate,
            string endDate,
            int summarySize,
            int page,
            int maxCount)
        {
            LogUtil.Info(Logger, "Search Keyword : {0}", keyword);
            LogUtil.Info(Logger, "Search Device : {0}", device.DeviceName);
            LogUtil.Info(Logger, "Search Range : {0}", range);
            LogUtil.Info(Logger, "Search Sort : {0}", sort);
            LogUtil.Info(Logger, "Search Date : {0}~{1}", startDate, endDate);
            LogUtil.Info(Logger, "Search Summary Size : {0}", summarySize);
            LogUtil.Info(Logger, "Search Page : {0}", page);
            LogUtil.Info(Logger, "Search MaxCount : {0}", maxCount);

            var query = new KmsSearch
            {
                Range = range,
                KeyWord = keyword,
                SummarySize = summarySize,
                Sort = sort,
                HighLight = new KmsSearch.HighLightStyle
                {
                    StartTag = "<b>",
                    EndTag= "</b>"
                },
                SCondition = new KmsSearch.Condition
                {
                    Start = startDate,
                    End = endDate
                },
                STarget = new KmsSearch.SearchTarget
                {
                    DeviceKey = device.DeviceKey,
                    Target = SearchUtil.GetSearchTarget(device),
                    Page = page,
                    MaxCount = maxCount
                }
            };

            return Search(query);
        }

        /// <summary>
        /// Lets a caller send a fully built KmsSearch. The reply is parsed by ParseSearchResultXml,
        /// which rethrows parse errors.
        /// </summary>
        public List<SearchResultData> Search(KmsSearch query)
        {
            var xml = CallApi(query);
            return ParseSearchResultXml(xml);
        }

        /// <summary>
        /// 검색 결과 파싱
        /// </summary>
        /// <param name="strXml"></param>
        /// <returns></returns>
        private static List<SearchResultData> ParseSearchResultXml(string strXml)
        {
            var retList = new List<SearchResultData>();

            var xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            xmlDoc.LoadXml(strXml);

            // This path starts with a slash, so it is an absolute XPath from the document root.
            // The other parsers in the class use relative paths from the document node.
            var targetNode = string.Format("/{0}/{1}/{2}", XmlElementKmsResponse, OpCodeSearch, "searchtarget");

            var nodeList = xmlDoc.SelectNodes(targetNode);

            if (nodeList == null)
            {
                return retList;
            }

            // Unlike the other parsers, a failure here is logged and rethrown, so one malformed
            // searchtarget fails the whole search instead of being skipped.
            try
            {

                foreach (XmlNode node in nodeList)
                {
                    var ret = new SearchResultData();


                    // target, devicekey, highlightkeyword, page, maxcount and totalcount are
                    // required on each searchtarget. Item fields below are optional and fall back
                    // to the defaults given to XmlUtil.
                    var target = node.SelectSingleNode("target").InnerText;
                    var deviceKey = node.SelectSingleNode("devicekey").InnerText;
                    var highlightKeyWord = node.SelectSingleNode("highlightkeyword").InnerText;
                    var page = Convert.ToInt32(node.SelectSingleNode("page").InnerText);
                    var maxCount = Convert.ToInt32(node.SelectSingleNode("maxcount").InnerText);
                    var totalCount = Convert.ToInt32(node.SelectSingleNode("totalcount").InnerText);


                    ret.Target = target;
                    ret.DeviceKey = deviceKey;
                    ret.HighlightKeyword = highlightKeyWord;
                    ret.Page = page;
                    ret.MaxCount = maxCount;
                    ret.TotalCount = totalCount;

                    var items = new List<SearchResultItemData>();
                    var nl = node.SelectNodes("item");

                    foreach (XmlNode n in nl)
                    {

                        var item = new SearchResultItemData();

                        var index = XmlUtil.GetSingleNodeIntData(n, "index", 0);
                        var type = XmlUtil.GetSingleNodeStringData(n, "type", "");
                        // The attached flag comes back as a nullable bool. The comparison with
                        // true below treats a null value as false.
                        var attached = XmlUtil.GetSingleNodeBoolData(n, "attached", false);
                        var extension = XmlUtil.GetSingleNodeStringData(n, "extension", "");
                        var filename = XmlUtil.GetSingleNodeStringData(n, "filename", "");
                        var highlight = XmlUtil.GetSingleNodeStringData(n, "filenamehighlight", "");
                        var url = XmlUtil.GetSingleNodeStringData(n, "url", "");
                        var size = XmlUtil.GetSingleNodeLongData(n, "size", 0);
                        var summary = XmlUtil.GetSingleNodeStringData(n, "summary", "");
                        var modifytime = XmlUtil.GetSingleNodeLongData(n, "modifytime", 0);
                        var location = XmlUtil.GetSingleNodeStringData(n, "location", "");
                        var resolution = XmlUtil.GetSingleNodeStringData(n, "resolution", "");
                        var folder = XmlUtil.GetSingleNodeStringData(n, "folder", "");

                        // modifytime falls back to 0 when the element is missing. That 0 is still
                        // passed through LongToDatetime.
                        var modifyTime = DateUtil.LongToDatetime(modifytime);

                        item.Index = index;
                        item.Type = type;
                        item.Attached = attached.Value;
                        item.Extension = extension;
                        item.FileName = filename;
                        item.HighLightFileName = highlight;
                        item.Url = url;
                        item.Size = size;
                        item.Summary = summary;
                        item.ModifyTime = modifyTime;
                        item.Folder = folder;
                        item.Resolution = resolution;
                        item.Location = location;

                        // Email title, sender and recipient are read only for mail items or items
                        // marked as attached. Other items keep the model's defaults for these
                        // fields.
                        if (type.Equals("mail") || (attached == true))
                        {
                            var emailTitle = XmlUtil.GetSingleNodeStringData(n, string.Format("{0}/{1}", "emailinfo", "title"), "");
                            var emailFrom = XmlUtil.GetSingleNodeStringData(n, string.Format("{0}/{1}", "emailinfo", "from"), "");
                            var emailTo = XmlUtil.GetSingleNodeStringData(n, string.Format("{0}/{1}", "emailinfo", "to"), "");


                            item.EmailTitle = emailTitle;
                            item.EmailFrom = emailFrom;
                            item.EmailTo = emailTo;
                        }

                        // Note fields are read for every item and default to empty strings when
                        // the noteinfo element is absent.
                        var noteUrl = XmlUtil.GetSingleNodeStringData(n, string.Format("{0}/{1}", "noteinfo", "noteurl"), "");
                        var noteTitle = XmlUtil.GetSingleNodeStringData(n, string.Format("{0}/{1}", "noteinfo", "title"), "");

                        item.NoteUrl = noteUrl;
                        item.NoteTitle = noteTitle;

                        // For mail items, the extension read above is replaced with "mail".
                        if (type.Equals("mail")) item.Extension = "mail";

                        items.Add(item);

                    }

                    ret.Items = items;

                    retList.Add(ret);
                }
            }
            catch (Exception e)
            {
                LogUtil.Error(Logger, e.Message, e);
                throw;
            }
            return retList;
        }

        /// <summary>
        /// Streams a file from the agent to savePath under saveFileName, starting at offset 0.
        /// progressCallback is handed to the client for progress reporting.
        /// </summary>
        public void DownloadOriginal(string filePath, string type, string target, string deviceKey, string savePath,
            string saveFileName, ProgressStatus progressCallback, string hostDeviceKey = null, KMSClient client = null)
        {
            var param = new KmsRequest<KmsDownloadOriginal>(_deviceInfo)
            {
                OpCode = new KmsDownloadOriginal
                {
                    FilePath = filePath,
                    OffSet = 0,
                    Type = type,
                    Target = target,
                    DeviceKey = deviceKey
                }
            };

            // HostDeviceKey is set on the request only for a non-empty value, so the request keeps
            // its default otherwise.
            if (!string.IsNullOrEmpty(hostDeviceKey))
            {
                param.HostDeviceKey = hostDeviceKey;
            }

            // A caller-supplied client is used when given; otherwise one is taken from
            // AgentHelper. Either way it is stored so DownloadCancel can stop this download.
            _kmsClient = client ?? GetAgent();

            _kmsClient.DownloadFile(param.OpCode.OpCodeName,
                param.Serialize(), savePath, saveFileName, progressCallback);

        }

        public void DownloadThumbnail(string filePath, int width, int height, int offset, string savePath,
            string saveFileName, ProgressStatus progressCallback, KMSClient client = null)
        {
            // This document only creates the CDATA node. With CDATA, characters such as & and < in
            // the path are not escaped when the request is serialized.
            var doc = new XmlDocument();
            var param = new KmsRequest<KmsDownloadThumbnail>(_deviceInfo)
            {
                OpCode = new KmsDownloadThumbnail
                {
                    FilePath = doc.CreateCDataSection(filePath),
                    OffSet = offset,
                    Width = width,
                    Height = height
                }
            };

            // Same client choice as DownloadOriginal. The field is overwritten, so DownloadCancel
            // affects only the most recently started download.
            _kmsClient = client ?? GetAgent();

            _kmsClient.DownloadFile(param.OpCode.OpCodeName,
                param.Serialize(), savePath, saveFileName, progressCallback);

        }

        /// <summary>
        /// Stops the download on the client stored by the last DownloadOriginal or
        /// DownloadThumbnail call. Before any download, the field is null and this call throws
        /// NullReferenceException.
        /// </summary>
        public void DownloadCancel()
        {
            _kmsClient.DownloadStop();
        }
    }
}
