/*
 * Helpers for WPF elements: Refresh and DoEvents push an empty delegate through the element's
 * dispatcher so that queued work at or above a given priority runs first. The DataGrid helpers
 * turn row and column indexes into realized row and cell containers. GetCell with indexes goes
 * through GetRow, which scrolls a virtualized row into view, and then searches that row's visual
 * tree with GetVisualChild for its cells presenter.
 */
using System;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LogView
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Shared no-op delegate; only the priority it is dispatched at matters.
        /// </summary>
        private static Action EmptyDelegate = delegate() { };

        public static void Refresh(this UIElement uiElement)
        {
            // Invoke blocks until the no-op runs at Render priority, so queued layout and render
            // work ahead of it is processed first.
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }

        public static void DoEvents(this UIElement uiElement)
        {
            // Background priority is below input and render, so this returns only after those
            // queued items are handled.
            uiElement.Dispatcher.Invoke(DispatcherPriority.Background, EmptyDelegate);
        }

        /// <summary>
        /// Depth-first search: each child is tested, then its whole subtree, before moving on to
        /// the next sibling; returns the first match, or null when there is none.
        /// </summary>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        public static DataGridRow GetSelectedRow(this DataGrid grid)
        {
            return grid.ItemContainerGenerator.ContainerFromItem(grid.SelectedItem) as DataGridRow;
        }

        public static DataGridRow GetRow(this DataGrid grid, int index)
        {
            // ContainerFromIndex returns null for rows that have not been generated yet.
            DataGridRow row = grid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
            if (row == null)
            {
                // may be virtualized, bring into view and try again
                grid.ScrollIntoView(grid.Items[index]);
                grid.UpdateLayout();
                row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
            }
            return row;
        }

        //------------------------------------------------
        public static DataGridCell GetCell(this DataGrid grid, DataGridRow row, int column)
        {
            if (row != null)
            {
                DataGridCellsPresenter presenter = ExtensionMethods.GetVisualChild<DataGridCellsPresenter>(row);

                if (presenter == null)
                {
                    grid.ScrollIntoView(row.Item, grid.Columns[column]);
                    row.UpdateLayout();
                    presenter = ExtensionMethods.GetVisualChild<DataGridCellsPresenter>(row);
                }

                // The column index selects the cell container within the row's presenter.
                DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                return cell;
            }
            return null;
        }

        //------------------------------------------------
        public static DataGridCell GetCell(this DataGrid grid, int row, int column)
        {
            DataGridRow rowContainer = grid.GetRow(row);
            return grid.GetCell(rowContainer, column);
        }
    }
}
