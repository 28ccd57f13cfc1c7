/*
 * Attached property that keeps a ScrollViewer at its bottom as content grows, unless the user has
 * scrolled up. Setting it true hooks ScrollChanged and jumps to the end. After that, each scroll
 * without a height change records whether the view is at the bottom, and each growth in height
 * scrolls to the end only when it was.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace DataImporterUI.Helper
{
    public static class AutoScrollBehavior
    {
        public static readonly DependencyProperty AutoScrollProperty =
           DependencyProperty.RegisterAttached("AutoScroll", typeof(bool), typeof(AutoScrollBehavior), new PropertyMetadata(false, AutoScrollPropertyChanged));

        /// <summary>
        /// This is static, so every ScrollViewer using the behavior shares the one flag.
        /// </summary>
        private static bool AutoScroll = true;

        public static void AutoScrollPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ScrollViewer scrollViewer = obj as ScrollViewer;
            if (scrollViewer != null && (bool)args.NewValue)
            {
                // Removing the handler first stops it being attached twice when the property is
                // set true again.
                scrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;
                scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
                scrollViewer.ScrollToEnd();
            }

        }
        private static void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;

            // A zero extent change means the view moved without the content growing. For example,
            // offset 300 with ScrollableHeight 300 turns following on, and offset 250 turns it
            // off.
            if (e.ExtentHeightChange.Equals(0))
            {
                if (scrollViewer.VerticalOffset.Equals(scrollViewer.ScrollableHeight))
                {
                    AutoScroll = true;
                }
                else
                {
                    AutoScroll = false;
                }
            }

            if (AutoScroll)
            {
                if (!e.ExtentHeightChange.Equals(0))
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.ExtentHeight);
            }
        }

        public static bool GetAutoScroll(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoScrollProperty);
        }

        public static void SetAutoScroll(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoScrollProperty, value);
        }
    }
}
