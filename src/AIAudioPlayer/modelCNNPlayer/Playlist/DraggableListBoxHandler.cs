/*
 * Reorders a list box's items by dragging. A mouse press arms a drag; moving more than 8 pixels
 * with the left button starts it from the item under the press point; a drop removes that item and
 * reinserts it at the item under the cursor.
 */
using System;
using System.Drawing;
using System.Text.Json.Serialization;
using System.Windows.Forms;

namespace AIAudioPlayer.modelCNNPlayer.Playlist
{
    /// <summary>
    /// lets the items of a list box be reordered by drag and drop
    /// </summary>
    public class DraggableListBoxHandler
    {
        private ListBox _listBox;
        private int _draggedIndex = -1;
        private Point _startLocation;
        /// <summary>
        /// Starts as true, so mouse moves before any press never begin a drag.
        /// </summary>
        private bool _started = true;

        public DraggableListBoxHandler(ListBox listBox)
        {
            _listBox = listBox;

            _listBox.AllowDrop = true;
            _listBox.MouseDown += (s, e) =>
            {
                _startLocation = e.Location;
                _started = false;
            };

            _listBox.MouseMove += (s, e) =>
            {
                if (e.Button == MouseButtons.Left && !_started)
                {
                    int xDiff = _startLocation.X - e.Location.X;
                    int yDiff = _startLocation.Y - e.Location.Y;
                    // This is the straight-line distance from the press point; moving 6 pixels
                    // right and 6 down gives about 8.49, which is enough to start a drag.
                    var drag = Math.Sqrt((yDiff * yDiff) + (xDiff * xDiff));
                    if (drag > 8)
                    {
                        _draggedIndex = _listBox.IndexFromPoint(_startLocation);
                        if (_draggedIndex != -1)
                            _listBox.DoDragDrop(_listBox.Items[_draggedIndex],
                                DragDropEffects.Move);
                        // DoDragDrop returns only after the drop ends, so DragOver and DragDrop
                        // see the index while it is still set, and resetting it afterwards disarms
                        // them.
                        _started = true;
                        _draggedIndex = -1;
                    }
                }
            };

            _listBox.DragOver += (s, e) =>
            {
                if (_draggedIndex != -1)
                    e.Effect = DragDropEffects.Move;
            };

            _listBox.DragDrop += (s, e) =>
            {
                Point point = _listBox.PointToClient(new Point(e.X, e.Y));
                // Dropping below the last item finds no index (-1) and leaves the list unchanged.
                int index = _listBox.IndexFromPoint(point);

                if (index != -1 && _draggedIndex != -1)
                {
                    object item = _listBox.Items[_draggedIndex];
                    _listBox.Items.RemoveAt(_draggedIndex);
                    _listBox.Items.Insert(index, item);
                }
            };
        }
    }
}
