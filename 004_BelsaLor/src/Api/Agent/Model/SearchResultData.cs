using System;
using System.Collections.Generic;
using BelsaLor.Api.Was.Model;
using BelsaLor.Env;

namespace BelsaLor.Api.Agent.Model
{
    /// <summary>
    /// 검색 결과
    /// </summary>
    public class SearchResultData : IComparable
    {
        /// <summary>
        /// 검색 대상
        /// </summary>
        public string Target { get; set; }

        /// <summary>
        /// 장치 키
        /// </summary>
        public string DeviceKey { get; set; }

        /// <summary>
        /// 하이라이트 키워드
        /// </summary>
        public string HighlightKeyword { get; set; }
        
        /// <summary>
        /// 현재 페이지 번호
        /// </summary>
        public int Page { get; set; }

        /// <summary>
        /// 최대 항목 개수
        /// </summary>
        public int MaxCount { get; set; }

        /// <summary>
        /// 전체 항목 개수
        /// </summary>
        public int TotalCount { get; set; }

        /// <summary>
        /// 항목 목록
        /// </summary>
        public List<SearchResultItemData> Items { get; set; }

        /// <summary>
        /// Sorts by the DeviceKind of each result's device, in ascending order. Both device keys
        /// must be present in
        /// SharedData's DeviceInfoDataMap, or the indexer throws. A null or non-SearchResultData
        /// argument leaves searchResultData null, and reading its DeviceKey then throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            SearchResultData searchResultData = obj as SearchResultData;
            DeviceInfoData otherDevice = SharedData.Instance.DeviceInfoDataMap[searchResultData.DeviceKey];
            DeviceInfoData thisDevice = SharedData.Instance.DeviceInfoDataMap[DeviceKey];

            return thisDevice.DeviceKind.CompareTo(otherDevice.DeviceKind);
        }

    }

    /// <summary>
    /// One entry in a search result page. Email fields apply to mail items and Note fields to
    /// Evernote items. Other fields may stay unset, depending on Type.
    /// </summary>
    public class SearchResultItemData
    {
        /// <summary>
        /// 리스트 인덱스
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// 파일 종류
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 이메일 내 첨부 파일
        /// </summary>
        public bool Attached { get; set; }

        /// <summary>
        /// 파일 확장자
        /// </summary>
        public string Extension { get; set; }

        /// <summary>
        /// 파일 이름
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 파일 경로
        /// </summary>
        public string Folder { get; set; }

        /// <summary>
        /// 상세 정보
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// 파일 해상도
        /// </summary>
        public string Resolution { get; set; }
        /// <summary>
        /// 하이라이팅 적용된 파일 제목
        /// </summary>
        public string HighLightFileName { get; set; }

        /// <summary>
        /// 다운로드 주소
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// 파일 사이즈
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// 요약
        /// </summary>
        public string Summary { get; set; }

        /// <summary>
        /// 생성 시간
        /// </summary>
        public DateTime ModifyTime { get; set; }

        /// <summary>
        /// 이메일 제목
        /// </summary>
        public string EmailTitle { get; set; }

        /// <summary>
        /// 이메일 보낸이
        /// </summary>
        public string EmailFrom { get; set; }

        /// <summary>
        /// 이메일 받은이
        /// </summary>
        public string EmailTo { get; set; }

        /// <summary>
        /// URL used to open the matching note. EvernoteApi.GetNoteUrl builds this form of link.
        /// </summary>
        public string NoteUrl { get; set; }

        public string NoteTitle { get; set; }
    }
}
