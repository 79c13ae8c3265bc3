using Fennovan.JalsaVel.DocumentDescription;

namespace Fennovan.JalsaVel.ViewModels
{
    /// <summary>
    /// Display snapshot of one annotation for the notes list; the texts are taken at construction,
    /// and ReaderViewModel builds new items each time Notes is read.
    /// </summary>
    public class AnnotationListBoxItem
    {
        private readonly Annotation m_annotation;
        private readonly string m_name;
        private readonly string m_content;
        private readonly string m_pageNumber;

        public Annotation Annotation { get { return m_annotation; } }
        public AnnotationType Type { get { return m_annotation.Type; } }
        public string Name { get { return m_name; } }
        public string Content { get { return m_content; } }
        public string PageNumber { get { return m_pageNumber; } }

        public AnnotationListBoxItem(Annotation annotation, ReaderViewModel viewModel)
        {
            m_annotation = annotation;
            // The name is the excerpt for highlights and notes, and page and date for bookmarks.
            m_name = annotation.GetName(viewModel);
            m_content = annotation.Content;
            m_pageNumber = annotation.GetHumanReadablePageNumber(viewModel);
        }
    }
}
