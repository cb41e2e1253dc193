/*
 * Holds per-row metadata for a DataGridView-based grid: whether the row is a page or a parameter,
 * its number and an arbitrary tag, all fixed at construction, plus mutable collapsed, read-only,
 * has-children, volatile and parent-row state. The setters store values as given, without
 * validation or change notification.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace ParamGridView
{
    public class RowDescriptor
    {
        private RowType _rowType;
        private int _number;
        private bool _collapsed;
        /// <summary>
        /// Null until assigned, because the constructor clears it.
        /// </summary>
        private DataGridViewRow _parentRow;
        private bool _readOnly;
        private object _tag;
        private bool _hasChildren;
        private bool _isVolatile;

        public RowType Type { get { return _rowType; } }
        public int Number { get { return _number; } }
        public bool Collapsed
        {
            get { return _collapsed; }
            set
            {
                _collapsed = value;
            }
        }
        public DataGridViewRow ParentRow
        {
            get { return _parentRow; }
            set { _parentRow = value; }
        }
        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                _readOnly = value;
            }
        }
        public object Tag { get { return _tag; } }

        public bool HasChildren
        {
            get { return _hasChildren; }
            set { _hasChildren = value; }
        }
        public bool IsVolatile
        {
            get { return _isVolatile; }
            set
            {
                _isVolatile = value;
            }
        }


        /// <summary>
        /// Page is listed first, so default(RowType) is Page.
        /// </summary>
        public enum RowType : byte  { Page, Parameter }

        /// <summary>
        /// The argument p becomes Number. IsVolatile is not assigned here and keeps the bool
        /// default of false.
        /// </summary>
        public RowDescriptor(RowType type, int p, object Tag)
        {
            _rowType = type;
            _number = p;
            _tag = Tag;
            _collapsed = false;
            _parentRow = null;
            _readOnly = false;
            _hasChildren = false;
        }
    }
}
