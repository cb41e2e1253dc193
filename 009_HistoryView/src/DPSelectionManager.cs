using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace HistoryView
{
    //  colors are used to color graph lines
    class DPSelectionManager
    {
        // delegate for notification of removal of node from queue
        public delegate void RemoveNodeDelegate(object sender, TreeNode treenode);
        /// <summary>
        /// Raised after a node has left the queue and its colour is freed, whether it was pushed
        /// out by a newer node or removed on request.
        /// </summary>
        public event RemoveNodeDelegate NodeRemovedEvent;

        private int _size;
        // queue of selected nodes from the treeview
        Queue<TreeNode> _queueNodeQueue;
        // dictionary of colors to track the colors assigned to graph lines
        Dictionary<TreeNode, Color> _colorByNode;
        /// <summary>
        /// Parallel to _listOfColors: entry i is true while colour i is assigned to a node in the
        /// queue.
        /// </summary>
        private bool[] _colorOccupiedList;
        private List<Color> _listOfColors;

        /// <summary>
        /// constructor, initializes queue size, capped at 7
        /// </summary>
        public DPSelectionManager(int size = 3)
        {
            // The cap matches the seven colours below, so every node in a full queue can get its
            // own colour.
            _size = size>7 ? 7 : size;
            _queueNodeQueue = new Queue<TreeNode>(size);
            _colorByNode = new Dictionary<TreeNode, Color>();
            _listOfColors = new List<Color>(new Color[] {
                Color.LightGreen, Color.LightSalmon, Color.LightSkyBlue, 
                Color.SandyBrown,Color.Orchid,Color.DarkGreen,Color.Chartreuse
            });
            // One flag per colour, so both arrays stay the same length; the loop below makes the
            // all-vacant start explicit.
            _colorOccupiedList = new bool[_listOfColors.Count];
            for (int col = 0; col < _listOfColors.Count; col++)
            {
                _colorOccupiedList[col] = false;
            }
        }

        /// <summary>
        /// adds a node to the queue WITHOUT refreshing the panel.  uses stack functionality 
        /// to push the node to the top.  If the queue is full, pops the 
        /// oldest node and vacates its color.  Assigns a color to the incoming node
        /// and returns that color
        /// </summary>
        /// <param name="node">the node to add to the queue</param>
        /// <returns>the color to be rendered with the node</returns>
        public Color AddToQueue(TreeNode node)
        {
            Color returnColor = Color.White;

            // if the queue's at capacity, vacate the oldest
            //  node's color (and address) and remove the oldest node
            if (_queueNodeQueue.Count >= _size)
            {
                // Oldest first: the queue is FIFO, so the longest-selected node is the one
                // displaced.
                TreeNode oldNode = _queueNodeQueue.Dequeue();
                // The colour is freed before the new node is added below, so the incoming node can
                // take over the slot just vacated.
                VacateColor(_colorByNode[oldNode]);
                _colorByNode.Remove(oldNode);
                // notify any listeners that a node has been removed from the queue
                if (NodeRemovedEvent != null)
                {
                    // Listeners hear about the displaced node only after its colour and dictionary
                    // entry are gone.
                    NodeRemovedEvent(this, oldNode);
                }
            }

            _queueNodeQueue.Enqueue(node);
            // Adding a node that is already queued throws, because the dictionary key already
            // exists.
            _colorByNode.Add(node, returnColor = GetNextAvailableColor());

            return returnColor;
        }

        /// <summary>
        /// gets a node's assigned color
        /// </summary>
        /// <param name="node">a tree node</param>
        /// <returns>the color assigned to that node</returns>
        public Color GetColor(TreeNode node)
        {
            // Throws if the node was never added or has already been removed.
            return _colorByNode[node];
        }

        /// <summary>
        /// finds the next available color in the color list and returns it;
        /// this method marks the color returned as occupied
        /// </summary>
        /// <returns></returns>
        private Color GetNextAvailableColor()
        {
            // Scans in list order, so the lowest-numbered free colour wins; for example, with
            // colours 0 and 2 taken, colour 1 is handed out next.
            for (int col = 0; col < _listOfColors.Count; col++)
            {
                if (!_colorOccupiedList[col])
                {
                    _colorOccupiedList[col] = true;
                    return _listOfColors[col];
                }
            }
            // if we don't find an available color, reuse the last one for 
            //  simplicity, mark it as occupied (again)
            _colorOccupiedList[_listOfColors.Count] = true;
            return _listOfColors[_listOfColors.Count-1];
        }

        /// <summary>
        /// removes the specified node from the queue, leaving the rest of the queue 
        /// untouched, given that there's multiple nodes in the queue.  if that node is
        /// (was) the only node in the queue, then set the second parameter to false, so
        /// that we can deselect the node to prevent flicker
        /// 
        /// NOTE: behavior of removeFromQueue:  this method removes a node from the queue, essentially
        /// shortening the queue.  when we call this method to remove a sensor, we're removing the
        /// last node in the queue by definition.  however, we may still be looking at a chart for that
        /// sensor.  so the removal action will cause a redraw, causing the removed chart to disappear
        /// from view unless we select the next thing to display.  so the next action happening should be
        /// removal of the remaining sensor, with no remaining sensors to display.  the problem then that we
        /// introduce is we lose scroll position.  the next job here is setting a scroll position fixed to 
        /// the panel.  
        /// </summary>
        /// <param name="nodeToRemove">the node to remove from the queue</param>
        /// <returns>the node remaining in the queue; null if empty</returns>
        public TreeNode RemoveFromQueue(TreeNode nodeToRemove)
        {
            // Walks the queue once by dequeuing each node and requeuing every node that is not the
            // target, so the other nodes stay in the queue.
            TreeNode tmpNode;
            TreeNode returnNode = null;

            // iterate thru the queue looking for the node to remove:
            //  dequeue each node N and examine:
            //    if N isn't the target, requeue N and repeat
            //      if we've found the node, remove from the color dictionary and
            //      vacate the color and exit
            for (int i = 0; i < _queueNodeQueue.Count; i++)
            {
                // remove the node from the queue and examine
                tmpNode = _queueNodeQueue.Dequeue();
                // Compares by reference, so only the same TreeNode instance that was added is
                // matched.
                if (tmpNode != nodeToRemove)
                {
                    // if not the node we're looking for, requeue the node
                    returnNode = tmpNode;
                    _queueNodeQueue.Enqueue(tmpNode);
                }
                else
                {
                    // found it!
                    //  vacate the color and remove it from the color dictionary
                    VacateColor(_colorByNode[nodeToRemove]);
                    _colorByNode.Remove(nodeToRemove);
                    // Stops at the match after moving the nodes not yet visited behind the requeued
                    // ones, so the queue keeps its original order.
                    for (int j = _queueNodeQueue.Count - i; j > 0; j--)
                    {
                        _queueNodeQueue.Enqueue(_queueNodeQueue.Dequeue());
                    }
                    break;
                }
            }

            // raise the event to notify graph objects to remove the chart;
            //  raising the event has to happen after the removal is complete
            //  b/c this automatically triggers a selection, thereby setting the
            //  needed selection changes
            if (NodeRemovedEvent != null)
            {
                // Raised whether or not the node was found in the queue.
                NodeRemovedEvent(this, nodeToRemove);
            }


            return returnNode;
        }
        
        /// <summary>
        /// finds the color in the occupied color list and marks it as vacant
        /// </summary>
        /// <param name="color"></param>
        private void VacateColor(Color color)
        {
            for (int vac = 0; vac < _colorOccupiedList.Length; vac++)
            {
                // Matches by colour value, so the first list entry equal to the colour is freed.
                if (_listOfColors[vac] == color)
                {
                    _colorOccupiedList[vac] = false;
                    return;
                }
            }
        }
    }
}
