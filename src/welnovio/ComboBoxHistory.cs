using System;
using System.Windows.Forms;
using System.Collections.Specialized;

namespace welnovio {

    /// <summary>
    /// Items is the working list and the stored collection mirrors it: SaveHistory copies Items
    /// back in list order, newest entry first.
    /// </summary>
    class ComboBoxHistory :ComboBox {

        // Until LoadHistory hands in the stored collection, the history is kept in this one.
        StringCollection _history = new StringCollection();

        public ComboBoxHistory() {
            this.Validated	+= new EventHandler(OnValidated);
            this.KeyDown	+= new KeyEventHandler(OnKeyDown);
        }

        //--------------------------------------------------------------------
        // OnValidated
        //--------------------------------------------------------------------
        public void OnValidated(Object sender, EventArgs e) {
            // Validated fires after focus leaves and validation passes, so an entry is recorded
            // once per edit, not once per keystroke.
            AddToHistory();
        }


        //--------------------------------------------------------------------
        // AddToHistory
        //--------------------------------------------------------------------
        private void AddToHistory() {
            // StringCollection.Contains compares with case, so "Abc" and "abc" are both kept.
            string	_str = this.Text;

            // If _str is empty or already registered in the history, do nothing
            if( _str.Length == 0  ||  _history.Contains( _str ) ) {
                return;
            }

            // Insert the Text in history
            this.Items.Insert( 0, _str );
            // Save the history
            SaveHistory();
        }

        //--------------------------------------------------------------------
        // LoadHistory
        //--------------------------------------------------------------------
        public void LoadHistory( StringCollection strResource ) {
            if( strResource == null ) {
                return;
            }

            // Keeps the caller's collection itself, so SaveHistory writes straight into the stored
            // settings object.
            _history = strResource;

            foreach( string str in strResource ) {
                this.Items.Add( str );
            }
        }

        //--------------------------------------------------------------------
		// SaveHistory
        //--------------------------------------------------------------------
        public void SaveHistory() {
            // Clears and refills so the stored order matches Items exactly, e.g. Items "b","a"
            // become history "b","a".
            _history.Clear();

            foreach( string str in this.Items ) {
                _history.Add( str );
            }
        }

        //--------------------------------------------------------------------
		// OnKeyDown
        //--------------------------------------------------------------------
        private void OnKeyDown(object sender, KeyEventArgs e) {
            // Only while the list is open, so Delete in the closed box still edits text. The
            // removal reaches the stored collection at once, as adding does.
            if( this.DroppedDown  &&  e.KeyCode == Keys.Delete ) {
                this.Items.Remove( this.SelectedItem );
                SaveHistory();
            }
        }

    }
}
