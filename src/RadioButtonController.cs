/*
 * Ties a yes/no radio button pair to one boolean: reads come from the yes button, and writes set
 * both buttons while the optional shared CheckedChanged handler is detached, so changes made in
 * code don't call it.
 */
using System;
using System.Windows.Forms;

namespace galvoVan
{
    public class RadioButtonController
    {
        RadioButton yesradiobutt_;
        RadioButton noradiobutt_;
        EventHandler checkedevh_;

        private void disableCheckedEventHandler()
        {
            if (checkedevh_ == null)
                return;

            yesradiobutt_.CheckedChanged -= checkedevh_;
            noradiobutt_.CheckedChanged -= checkedevh_;
        }

        private void enableCheckedEventHandler()
        {
            if (checkedevh_ == null)
                return;

            yesradiobutt_.CheckedChanged += checkedevh_;
            noradiobutt_.CheckedChanged += checkedevh_;
        }

        public RadioButtonController(RadioButton yes, RadioButton no, EventHandler checkedevh = null)
        {
            yesradiobutt_ = yes;
            noradiobutt_ = no;
            if (checkedevh != null) checkedevh_ = checkedevh;
        }

        public bool getBoolvalue()
        {
            return yesradiobutt_.Checked;
        }

        public void setBoolValue(Boolean yn)
        {
            // The constructor never subscribes the handler, so this removal does nothing on the
            // first call, and the handler is first attached when the method re-enables it.
            disableCheckedEventHandler();

            yesradiobutt_.Checked = yn;
            noradiobutt_.Checked = !yn;

            enableCheckedEventHandler();
        }


    }
}
