/*
 * Defines the XML request bodies sent to the agent. Each concrete op code class passes one of the
 * base constants to the base constructor and uses the same constant as its XmlRoot, so one string
 * names both the operation and its element. KmsRequest<T> wraps a payload with the host device key
 * and renames the OpCode element to T's root name through attribute overrides. It then serializes
 * everything to a string that declares UTF-8 and carries no namespace attributes. Null reference
 * properties are left out of the output, while int properties are always written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using BelsaLor.Api.Was.Model;
using BelsaLor.Model;

namespace BelsaLor.Api.Agent.Request
{
    /// <summary>
    /// Base of every request payload. Its constants double as the subclasses' XmlRoot names and as
    /// the element name KmsRequest gives the payload.
    /// </summary>
    public abstract class KmsOpCode
    {
        /// <summary>
        /// 원본 다운로드
        /// </summary>
        public const string KmsDownloadOriginal = "kms_download_original";

        /// <summary>
        /// Kept out of the XML, since the element name already carries the operation; this value is
        /// for in-process use.
        /// </summary>
        [XmlIgnore]
        public string OpCodeName { get; private set; }


        /// <summary>
        /// 인덱싱 보고
        /// </summary>
        public const string KmsReportIndexinginfo = "kms_reportindexinginfo";

        /// <summary>
        /// 섬네일 다운로드
        /// </summary>
        public const string KmsDownloadThumbnail = "kms_download_thumbnail";

        /// <summary>
        /// 디렉토리 정보 얻기
        /// </summary>
        public const string KmsGetDirectoryInfo = "kms_getdirectoryinfo";

        /// <summary>
        /// 인덱스 조회하기
        /// </summary>
        public const string KmsGetIndexingDiskDrives = "kms_getindexingdiskdrives";

        /// <summary>
        /// 인덱싱 대상 디렉토리 정보
        /// </summary>
        public const string KmsGetIndexingFolders = "kms_getindexingfolders";

        /// <summary>
        /// 인덱싱 파일 포맷 정보 얻어오기
        /// </summary>
        public const string KmsGetIndexingFormat = "kms_getindexingformat";

        /// <summary>
        /// 검색 하기
        /// </summary>
        public const string KmsSearch = "kms_search";

        /// <summary>
        /// 인덱싱 설정
        /// </summary>
        public const string KmsSetIndexing = "kms_setindexing";

        /// <summary>
        /// 인덱싱 대상 설정
        /// </summary>
        public const string KmsSetIndexingFolders = "kms_setindexingfolders";

        /// <summary>
        /// 인덱싱 파일 포맷 설정
        /// </summary>
        public const string KmsSetIndexingFormat = "kms_setindexingformat";

        /// <summary>
        /// 인덱싱 수집 방법 조회
        /// </summary>
        public const string KmsGetIndexingMethod = "kms_get_indexingmethod";

        /// <summary>
        /// 인덱싱 수집 방법 설정
        /// </summary>
        public const string KmsSetIndexingMethod = "kms_set_indexingmethod";

        /// <summary>
        /// Protected, so only subclasses set the name, each from its parameterless constructor,
        /// which XmlSerializer also requires.
        /// </summary>
        protected KmsOpCode(string opCodeName)
        {
            this.OpCodeName = opCodeName;
        }
    }

    [Serializable, XmlRoot(KmsOpCode.KmsDownloadOriginal)]
    public class KmsDownloadOriginal : KmsOpCode
    {
        public KmsDownloadOriginal() : base(KmsOpCode.KmsDownloadOriginal) { }

        /// <summary>
        /// 파일 경로
        /// </summary>
        [XmlElement("filepath")]
        public string FilePath { get; set; }

        /// <summary>
        /// 다운로드 시작 위치
        /// </summary>
        [XmlElement("offset")]
        public int OffSet { get; set; }

        /// <summary>
        /// 타입
        /// </summary>
        [XmlElement("type")]
        public string Type { get; set; }

        /// <summary>
        /// API 타겟
        /// </summary>
        [XmlElement("target")]
        public string Target { get; set; }

        /// <summary>
        /// 디바이스 키
        /// </summary>
        [XmlElement("devicekey")]
        public string DeviceKey { get; set; }
    }

    /// <summary>
    /// FilePath is an XmlCDataSection, so the serializer writes the path as a CDATA block in which
    /// characters such as &amp; and &lt; are not escaped. KmsDownloadOriginal instead sends a plain
    /// string path.
    /// </summary>
    [Serializable, XmlRoot(KmsOpCode.KmsDownloadThumbnail)]
    public class KmsDownloadThumbnail : KmsOpCode
    {
        public KmsDownloadThumbnail() : base(KmsOpCode.KmsDownloadThumbnail) { }

        /// <summary>
        /// 파일 경로
        /// </summary>
        [XmlElement("filepath")]
        public XmlCDataSection FilePath { get; set; }

        /// <summary>
        /// 다운로드 시작 위치
        /// </summary>
        [XmlElement("offset")]
        public int OffSet { get; set; }

        /// <summary>
        /// Width, Height and OffSet are ints, so a default of 0 is still written as an element
        /// holding 0 rather than being omitted.
        /// </summary>
        [XmlElement("width")]
        public int Width { get; set; }

        [XmlElement("height")]
        public int Height { get; set; }
    }

    [Serializable, XmlRoot(KmsOpCode.KmsGetDirectoryInfo)]
    public class KmsGetDirectoryInfo : KmsOpCode
    {
        public KmsGetDirectoryInfo() : base(KmsOpCode.KmsGetDirectoryInfo) { }

        /// <summary>
        /// 디렉토리 경로
        /// </summary>
        [XmlElement("directorypath")]
        public string DirectoryPath { get; set; }
    }

    [Serializable, XmlRoot(KmsOpCode.KmsGetIndexingDiskDrives)]
    public class KmsGetIndexingDiskDrives : KmsOpCode
    {
        public KmsGetIndexingDiskDrives() : base(KmsOpCode.KmsGetIndexingDiskDrives) { }

        /// <summary>
        /// API 타겟
        /// </summary>
        [XmlElement("target")]
        public string Target { get; set; }

        /// <summary>
        /// 디바이스 키
        /// </summary>
        [XmlElement("devicekey")]
        public string DeviceKey { get; set; }
    }

    [Serializable, XmlRoot(KmsOpCode.KmsGetIndexingFolders)]
    public class KmsGetIndexingFolders : KmsOpCode
    {
        public KmsGetIndexingFolders() : base(KmsOpCode.KmsGetIndexingFolders) { }

        /// <summary>
        /// API 타겟
        /// </summary>
        [XmlElement("target")]
        public string Target { get; set; }

        /// <summary>
        /// 디바이스 키
        /// </summary>
        [XmlElement("devicekey")]
        public string DeviceKey { get; set; }
    }

    /// <summary>
    /// Has no fields, so it serializes as an empty kms_getindexingformat element.
    /// </summary>
    [Serializable, XmlRoot(KmsOpCode.KmsGetIndexingFormat)]
    public class KmsGetIndexingFormat : KmsOpCode
    {
        public KmsGetIndexingFormat() : base(KmsOpCode.KmsGetIndexingFormat) { }
    }

    [Serializable, XmlRoot(KmsOpCode.KmsSetIndexingMethod)]
    public class KmsSetIndexingMethod : KmsOpCode
    {
        public KmsSetIndexingMethod() : base(KmsOpCode.KmsSetIndexingMethod) { }

        /// <summary>
        /// 인덱싱 방법
        /// </summary>
        [XmlElement("indexingmethod")]
        public string IndexingMethod { get; set; }

        /// <summary>
        /// 인덱싱 시간
        /// </summary>
        [XmlElement("indexingtime")]
        public string IndexingTime { get; set; }
    }

    /// <summary>
    /// No fields, so only an empty root element is sent.
    /// </summary>
    [Serializable, XmlRoot(KmsOpCode.KmsGetIndexingMethod)]
    public class KmsGetIndexingMethod : KmsOpCode
    {
        public KmsGetIndexingMethod() : base(KmsOpCode.KmsGetIndexingMethod) { }
    }

    /// <summary>
    /// No fields, so only an empty root element is sent.
    /// </summary>
    [Serializable, XmlRoot(KmsOpCode.KmsReportIndexinginfo)]
    public class KmsReportIndexingInfo : KmsOpCode
    {
        public KmsReportIndexingInfo() : base(KmsOpCode.KmsReportIndexinginfo) { }
    }

    /// <summary>
    /// XML Data를 생성하기 위한 Object
    /// </summary>
    [Serializable, XmlRoot("kms_request")]
    public class KmsRequest<T> where T : KmsOpCode
    {
        /// <summary>
        /// Written first in the wrapper. The DeviceInfoData constructor fills it from the device's
        /// HostKey, not its DeviceKey, so the device and host constructors both send a host key.
        /// </summary>
        [XmlElement(ElementName = "hostdevicekey")]
        public string HostDeviceKey { get; set; }
        /// <summary>
        /// Has no attribute of its own. GetOverrides supplies its element name; without it the
        /// element would be named OpCode.
        /// </summary>
        public T OpCode { get; set; }

        /// <summary>
        /// Parameterless constructor required by XmlSerializer. It leaves HostDeviceKey null, and a
        /// null HostDeviceKey is omitted from the output.
        /// </summary>
        public KmsRequest()
        {

        }

        /// <summary>
        /// Static, so it is held separately for each closed type such as
        /// KmsRequest&lt;KmsSearch&gt;, and it is created on the first Serialize call.
        /// </summary>
        private static XmlSerializer _serializer;

        public KmsRequest(string hostDeviceKey)
        {
            this.HostDeviceKey = hostDeviceKey;
        }

        public KmsRequest(DeviceInfoData device)
        {
            this.HostDeviceKey = device.HostKey;
        }

        public KmsRequest(HostInfoData host)
        {
            this.HostDeviceKey = host.HostKey;
        }

        /// <summary>
        /// Renames the OpCode element to T's root name; for KmsSearch, the payload becomes a
        /// kms_search element inside kms_request. The overrides only take effect when the cached
        /// serializer is first built.
        /// </summary>
        public XmlAttributeOverrides GetOverrides()
        {
            var attrs = new XmlAttributes();
            attrs.XmlElements.Add(new XmlElementAttribute() { ElementName = this.GetGenericClassElementName() });
            var overrides = new XmlAttributeOverrides();
            overrides.Add(typeof(KmsRequest<T>), "OpCode", attrs);
            return overrides;
        }

        /// <summary>
        /// Takes the first XmlRootAttribute on T. A T without one falls back to its lowercase class
        /// name, so a class named FooBar would give foobar.
        /// </summary>
        private string GetGenericClassElementName()
        {
            var attributes = Attribute.GetCustomAttributes(typeof(T));
            foreach (XmlRootAttribute rootAttribute in attributes.OfType<XmlRootAttribute>())
            {
                return rootAttribute.ElementName;
            }

            return typeof(T).Name.ToLower();
        }

        /// <summary>
        /// For KmsGetDirectoryInfo with key K, the output is a utf-8 XML declaration, then
        /// kms_request containing hostdevicekey K followed by kms_getdirectoryinfo with its
        /// directorypath child.
        /// </summary>
        public string Serialize()
        {
            var ns = new System.Xml.Serialization.XmlSerializerNamespaces();
            // An empty prefix mapped to an empty namespace stops the serializer from adding its
            // default xmlns:xsi and xmlns:xsd attributes.
            ns.Add("", "");
            // The overrides vary by T, so each T builds its serializer once and keeps it; every new
            // serializer with overrides loads an assembly that is never unloaded.
            var xs = _serializer ?? (_serializer = new XmlSerializer(this.GetType(), this.GetOverrides()));
            var sw = new Utf8StringWriter();
            xs.Serialize(sw, this, ns);
            return sw.ToString();
        }

        /// <summary>
        /// StringWriter reports UTF-16 by default, and the serializer copies the writer's encoding
        /// into the XML declaration. Overriding Encoding makes the declaration say utf-8, while the
        /// result is still an ordinary .NET string.
        /// </summary>
        public class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding { get { return Encoding.UTF8; } }
        }
    }

    /// <summary>
    /// SearchTarget, Condition and HighLightStyle each become a child element only when set,
    /// because null references are skipped. Page, MaxCount and SummarySize are ints and are always
    /// sent, even as 0.
    /// </summary>
    [Serializable, XmlRoot(KmsOpCode.KmsSearch)]
    public class KmsSearch : KmsOpCode
    {
        public KmsSearch() : base(KmsOpCode.KmsSearch) { }

        /// <summary>
        /// 검색 대상
        /// </summary>
        [XmlElement("searchtarget")]
        public SearchTarget STarget { get; set; }

        /// <summary>
        /// 기간 조건
        /// </summary>
        [XmlElement("condition")]
        public Condition SCondition { get; set; }

        /// <summary>
        /// 강조 효과
        /// </summary>
        [XmlElement("highlightstyle")]
        public HighLightStyle HighLight { get; set; }

        /// <summary>
        /// 검색어
        /// </summary>
        [XmlElement("keyword")]
        public string KeyWord { get; set; }

        /// <summary>
        /// 결과 범위
        /// </summary>
        [XmlElement("range")]
        public string Range { get; set; }

        /// <summary>
        /// 정렬
        /// </summary>
        [XmlElement("sort")]
        public string Sort { get; set; }

        /// <summary>
        /// 요약 크기
        /// </summary>
        [XmlElement("summarysize")]
        public int SummarySize { get; set; }

        /// <summary>
        /// 검색 대상
        /// </summary>
        [Serializable]
        public class SearchTarget
        {
            /// <summary>
            /// API 타켓
            /// </summary>
            [XmlElement("target")]
            public string Target { get; set; }

            /// <summary>
            /// 디바이스 키
            /// </summary>
            [XmlElement("devicekey")]
            public string DeviceKey { get; set; }

            /// <summary>
            /// 페이지
            /// </summary>
            [XmlElement("page")]
            public int Page { get; set; }

            /// <summary>
            /// 최대 결과 수
            /// </summary>
            [XmlElement("maxcount")]
            public int MaxCount { get; set; }
        }

        /// <summary>
        /// 강조 효과 CSS
        /// </summary>
        [Serializable]
        public class HighLightStyle
        {
            /// <summary>
            /// 시작 태그
            /// </summary>
            [XmlElement("starttag")]
            public string StartTag { get; set; }

            /// <summary>
            /// 종료 태그
            /// </summary>
            [XmlElement("endtag")]
            public string EndTag { get; set; }
        }

        /// <summary>
        /// 기간 조건
        /// </summary>
        [Serializable]
        public class Condition
        {
            /// <summary>
            /// 시작
            /// </summary>
            [XmlElement("start")]
            public string Start { get; set; }

            /// <summary>
            /// 끝
            /// </summary>
            [XmlElement("end")]
            public string End { get; set; }
        }
    }

    [Serializable, XmlRoot(KmsOpCode.KmsSetIndexing)]
    public class KmsSetIndexing : KmsOpCode
    {
        public KmsSetIndexing() : base(KmsOpCode.KmsSetIndexing) { }

        /// <summary>
        /// 인덱싱 요청 타입
        /// </summary>
        [XmlElement("target")]
        public string Target { get; set; }

        /// <summary>
        /// 디바이스 키
        /// </summary>
        [XmlElement("devicekey")]
        public string DeviceKey { get; set; }

        /// <summary>
        /// 명령
        /// </summary>
        [XmlElement("command")]
        public string Command { get; set; }
    }

    /// <summary>
    /// Each entry of Folder becomes its own folder element directly under the payload, with no
    /// wrapping list element. An empty or null list sends none.
    /// </summary>
    [Serializable, XmlRoot(KmsOpCode.KmsSetIndexingFolders)]
    public class KmsSetIndexingFolders : KmsOpCode
    {
        public KmsSetIndexingFolders() : base(KmsOpCode.KmsSetIndexingFolders) { }

        /// <summary>
        /// 인덱싱 요청 타입
        /// </summary>
        [XmlElement("target")]
        public string Target { get; set; }

        /// <summary>
        /// 디바이스 키
        /// </summary>
        [XmlElement("devicekey")]
        public string DeviceKey { get; set; }

        /// <summary>
        /// 폴더
        /// </summary>
        [XmlElement("folder")]
        public List<string> Folder { get; set; }
    }

    /// <summary>
    /// Indexing and Search share the IndexingFormat shape, and either one left null is omitted.
    /// Inside it, categories and addextensions wrap repeated category and extension elements, while
    /// removeextensions is a single string.
    /// </summary>
    [Serializable, XmlRoot(KmsOpCode.KmsSetIndexingFormat)]
    public class KmsSetIndexingFormat : KmsOpCode
    {
        public KmsSetIndexingFormat() : base(KmsOpCode.KmsSetIndexingFormat) { }

        [XmlElement("indexing")]
        public IndexingFormat Indexing { get; set; }

        [XmlElement("search")]
        public IndexingFormat Search { get; set; }

        public class IndexingFormat
        {
            [XmlElement("categories")]
            public CategoryList Categories { get; set; }

            [XmlElement("addextensions")]
            public AddExtensionList AddExtensions { get; set; }

            [XmlElement("removeextensions")]
            public string RemoveExtensions { get; set; }
        }

        public class CategoryList
        {
            [XmlElement("category")]
            public List<string> Category { get; set; }

            /// <summary>
            /// Starts empty so callers can Add without a null check. Serialized while still empty,
            /// it gives a bare categories element.
            /// </summary>
            public CategoryList()
            {
                Category = new List<string>();
            }
        }

        public class AddExtensionList
        {
            [XmlElement("extension")]
            public List<string> Extensions { get; set; }

            /// <summary>
            /// Same pattern as CategoryList: starts empty, so an unused list yields a bare
            /// addextensions element.
            /// </summary>
            public AddExtensionList()
            {
                Extensions = new List<string>();
            }
        }
    }
}
