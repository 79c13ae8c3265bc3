using System.Windows;
using System.Windows.Controls;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Reader
{
	/// <summary>
	/// Implements the logic of the annotation dialog box.
	/// </summary>
	public partial class AnnotationDialogBox : ReaderDialog
	{
		// FIELDS
		// Current view model.
		private readonly ReaderViewModel m_viewModel;
		// The annotation we're currently working with.
		private readonly Annotation m_currentAnnotation;
		// Whether we're creating a new one or editing an existing one.
		private readonly bool m_isNewAnnotation;
		// Whether we're closing this with cancel (or by pressing ok).
		private bool m_isCancelling;

		// METHODS
		/// <summary>
		/// Initializes a new instance of the <see cref="AnnotationDialogBox" /> class.
		/// </summary>
		public AnnotationDialogBox(ReaderViewModel viewModel, Annotation annotation, bool isNewAnnotation)
		{
			InitializeComponent();

			m_viewModel = viewModel;
			m_currentAnnotation = annotation;
			m_isNewAnnotation = isNewAnnotation;
			// Starts as cancelling, so any close other than OK, including the window's close
			// button, is treated as a cancel.
			m_isCancelling = true;
		}

		/// <summary>
		/// Event handler for when the dialog has loaded.
		/// </summary>
		protected virtual void OnLoaded(object sender, RoutedEventArgs e)
		{
			ExcerptText.Text = m_currentAnnotation.GetName(m_viewModel);
			// A new note keeps the default "Add Note" texts and an empty note box.
			if (m_isNewAnnotation)
			{
				return;
			}

			AnnotationDialogTitle.Text = App.GetString("ViewAnnotationDialogBoxTitle");
			AnnotationTextBlock.Text = App.GetString("ViewAnnotationTextBlock");
			AnnotationText.Text = m_currentAnnotation.Content;
		}


		/// <summary>
		/// Event handler for when the OK button is clicked.
		/// </summary>
		/// <param name="sender">The OK button.</param>
		/// <param name="e">Routed event arguments.</param>
		private void OnOkClick(object sender, RoutedEventArgs e)
		{
			// Cleared before Close because OnClosed runs during Close and reads this flag.
			m_isCancelling = false;
			Close();

			var modifiedAnnotation = false;
			// An ordinal compare; the analytics event below fires only when the text actually
			// changed.
			if (string.Compare(m_currentAnnotation.Content, AnnotationText.Text) != 0)
			{
				m_currentAnnotation.UpdateContent(AnnotationText.Text);
				modifiedAnnotation = true;
			}

			// A new annotation is handed to the view model even when its text is unchanged.
			if (m_isNewAnnotation)
			{
				// Save it to the viewmodel's document
				m_viewModel.UpdateAnnotations(m_currentAnnotation);
			}
			else
			{
				// If there was a modified annotation, write it to the file, then create a modify event for the
				// analytics engine.
				m_viewModel.SaveAnnotationFile();
				if (modifiedAnnotation)
				{
					m_viewModel.RegisterAnnotationUpdateAnalyticsEvent(m_currentAnnotation);
				}
			}
		}
        
		/// <summary>
		/// Called when the dialog is closed.
		/// </summary>
		/// <param name="e">Routed event arguments.</param>
		protected override void OnClosed(System.EventArgs e)
		{
			base.OnClosed(e);

			// If the user pressed cancel (or just closed the dialog) on a new annotation, remove
			// its highlight too; an existing annotation keeps its highlight.
			if (!m_isCancelling || !m_isNewAnnotation)
			{
				return;
			}

			m_viewModel.RemoveAnnotationHighlight(m_currentAnnotation);
		}
	}
}
