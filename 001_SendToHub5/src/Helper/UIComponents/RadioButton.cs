/*
 * Empty subclass of the Windows Forms radio button that adds no behavior.
 */
namespace SendToHub5.Helper.UIComponents
{
    class RadioButton : System.Windows.Forms.RadioButton
    {
    }
}
