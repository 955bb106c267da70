using System.Windows;
using System.Windows.Controls;

namespace telviVel
{
    /// <summary>
    /// Frame of a main-window panel: Header on top, Footer at the bottom, Content between. The
    /// default template lays them out in a DockPanel; a style may give another Template.
    /// </summary>
    public class HeaderFooterFrame : HeaderedContentControl
    {
        public static readonly DependencyProperty FooterProperty =
            DependencyProperty.Register("Footer", typeof(object), typeof(HeaderFooterFrame));

        static HeaderFooterFrame()
        {
            FrameworkElementFactory dock = new FrameworkElementFactory(typeof(DockPanel));
            FrameworkElementFactory header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(ContentPresenter.ContentSourceProperty, "Header");
            header.SetValue(DockPanel.DockProperty, Dock.Top);
            FrameworkElementFactory footer = new FrameworkElementFactory(typeof(ContentPresenter));
            footer.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(FooterProperty));
            footer.SetValue(DockPanel.DockProperty, Dock.Bottom);
            dock.AppendChild(header);
            dock.AppendChild(footer);
            dock.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));

            // Without a theme style of its own, the frame uses this template unless a style sets one.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HeaderFooterFrame), new FrameworkPropertyMetadata(typeof(HeaderFooterFrame)));
            TemplateProperty.OverrideMetadata(typeof(HeaderFooterFrame), new FrameworkPropertyMetadata(new ControlTemplate(typeof(HeaderFooterFrame)) { VisualTree = dock }));
        }

        public object Footer
        {
            get { return GetValue(FooterProperty); }
            set { SetValue(FooterProperty, value); }
        }
    }
}
