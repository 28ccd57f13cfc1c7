using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using DICommon.Resources;

namespace DataImporterUI
{
  /// <summary>
  /// Interaction logic for UctHistory.xaml
  /// </summary>
  public partial class UctHistory : UserControl
  {
    #region CONSTRUCTORS

    public UctHistory()
    {
      this.InitializeComponent();
    }

    #endregion

    #region EVENTS

    private void GridHistory_Sorting(object sender, DataGridSortingEventArgs e)
    {
      // Marks the sort as handled so the DataGrid does not reorder its own rows; the view model
      // reloads them in the new order instead.
      e.Handled = true;
      HistoryViewModel historyViewModel = (HistoryViewModel)this.DataContext;
      DataGrid dataGrid = (DataGrid)sender;
      historyViewModel.HistoryDataGrid = dataGrid;

      string sortMemberPath = e.Column.SortMemberPath;
      //remove arrow of current sorted column
      if (sortMemberPath != historyViewModel.CurrentSortColumn)
      {
        // A newly clicked column sorts ascending unless its SortDirection is already Ascending.
        // The grid never sets SortDirection because its own sort is cancelled, so the first click
        // normally sorts ascending.
        historyViewModel.AscendingSort = e.Column.SortDirection != System.ComponentModel.ListSortDirection.Ascending;
        if (!string.IsNullOrWhiteSpace(historyViewModel.CurrentSortColumn))
        {
          // The previously sorted column gets its plain header back so only one arrow is shown.
          DataGridColumn column = dataGrid.Columns[dataGrid.Columns.IndexOf(dataGrid.Columns.FirstOrDefault(c => c.SortMemberPath == historyViewModel.CurrentSortColumn))];
          if (column != null)
          {
            column.HeaderTemplate = this.Resources["DefaultHeaderTelplate"] as DataTemplate;
          }
        }
      }
      else
      {
        // Clicking the same column again reverses the direction.
        historyViewModel.AscendingSort = !historyViewModel.AscendingSort;
      }

      // Stored before the refill so the reload sorts by the newly clicked column.
      historyViewModel.CurrentSortColumn = sortMemberPath;

      //fill dataGrid
      historyViewModel.FillDataGridHistory(true);

      // Display sort direction with arrow for the current sort column
      if (historyViewModel.AscendingSort) // Sort ascending, add up arrow
      {
        e.Column.HeaderTemplate = this.Resources["HeaderTemplateArrowUp"] as DataTemplate;
      }
      else // Sort descending, add down arrow
      {
        e.Column.HeaderTemplate = this.Resources["HeaderTemplateArrowDown"] as DataTemplate;
      }
    }

    /// <summary>
    /// When the Id dms source column is updated, filter text box is updated.
    /// </summary>
    private void IdDmsSource_StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // Keeps the filter box 10 px narrower than its column, truncated to whole pixels. For
      // example, a column 123.6 wide gives a box 113 wide.
      TBx_FilterIdDmsSource.Width = (int)(TBx_idDmsSource.ActualWidth - 10);
    }

    /// <summary>
    /// When the Id portal column is updated, filter text box is updated.
    /// </summary>
    private void IdPortal_StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      TBx_FilterIdPortal.Width = (int)(TBx_idPortal.ActualWidth - 10);
    }

    /// <summary>
    /// When the document column is updated, filter text box is updated.
    /// </summary>
    private void Document_StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      TBx_FilterDocument.Width = (int)(TBx_document.ActualWidth - 10);
    }

    /// <summary>
    /// Hyperlink Click event handler
    /// </summary>
    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
      // Opens the portal link with the shell's default handler for that URI.
      Process.Start(e.Uri.AbsoluteUri);
    }

    #endregion
  }
}
