/*
 * Reads a guide description from an XML file at construction time. Headlines are the text of every
 * li element under toc elements. Chapters come from chapter elements under guide, each with its h2
 * text and page elements. Each page yields its li texts and the first attribute of each img
 * element. The results are exposed as ChapterData and PageData structs until ClearXMLData releases
 * the document and both lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace StrategyGuide
{
    public class XMLParser
    {
        public List<string> Headlines { get; private set; }
        public List<ChapterData> ChapterDataList { get; private set; }
        private XDocument _xml;
        
        public XMLParser(string pathToXML)
        {
            // XDocument.Load throws on a missing file or malformed XML, so the constructor throws
            // as well.
            _xml = XDocument.Load(pathToXML);
            Headlines = ExtractHeadlines();
            ChapterDataList = ExtractChapterData();
        }

        private List<string> ExtractHeadlines()
        {
            // Descendants searches at every depth, so nested li elements are included in document
            // order. A document without a root yields an empty list.
            return _xml.Root?.Descendants("toc").Descendants("li")
                .Select(li => li.Value).ToList() ?? new List<string>();
        }

        private List<ChapterData> ExtractChapterData()
        {
            var chapters = _xml.Root?.Descendants("guide").Descendants("chapter").ToList();
            // Without a root this returns null, not an empty list.
            if (chapters == null)
            {
                return null;
            }
            var chapterDataList = new List<ChapterData>();
            foreach (XElement chapter in chapters)
            {
                // A chapter with no direct h2 child gets a null headline.
                string headline = chapter.Element("h2")?.Value;
                var pages = chapter.Descendants("page").ToList();
                var pageDataList = ExtractPageDataList(pages);
                var chapterData = new ChapterData(headline, pageDataList);
                chapterDataList.Add(chapterData);
            }
            return chapterDataList;
        }

        private List<PageData> ExtractPageDataList(List<XElement> pages)
        {
            var pageDataList = new List<PageData>();
            // Numbering restarts at 1 for each chapter, so the second page of any chapter is 2.
            var pageNumber = 1;
            foreach (XElement page in pages)
            {
                var content = page.Descendants("li").Select(li => li.Value).ToList();
                // The first attribute of each img is used whatever its name.
                var images = page.Descendants("img").Select(img => img.FirstAttribute.Value).ToList();
                var pageData = new PageData(pageNumber, content, images);
                pageDataList.Add(pageData);
                pageNumber++;
            }
            return pageDataList;
        }
        /// <summary>
        /// After this call, Headlines and ChapterDataList return null.
        /// </summary>
        public void ClearXMLData()
        {
            _xml = null;
            Headlines = null;
            ChapterDataList = null;
        }
    }

    /// <summary>
    /// A struct holding list references, so its copies share the same page list.
    /// </summary>
    public struct ChapterData
    {
        public string Headline { get; }
        public List<PageData> PageDataList { get; }
        public ChapterData(string headline, List<PageData> pageDataList)
        {
            Headline = headline;
            PageDataList = pageDataList;
        }
    }
    public struct PageData
    {
        public int PageNumber { get; }
        public List<string> Content { get; }
        public List<string> Images { get; }
        public PageData(int pageNumber, List<string> content, List<string> images)
        {
            PageNumber = pageNumber;
            Content = content;
            Images = images;
        }
    }
}
