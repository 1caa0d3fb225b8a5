namespace WarioOldies.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using SonicJewels.CogWheel;
    public class TextBoxGameGenie : TextBox
    {
        public TextBoxGameGenie()
            : base()
        {
            this.TextChanged += this.TextBoxMask_TextChanged;
            // Caps input at 11 characters.
            this.MaxLength = 11;
        }


        private void TextBoxMask_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Blank text is left alone and keeps its current colour.
            if( this.Text.Trim() != string.Empty )
            {
                var textbox = sender as TextBox;

                try
                {
                    GameGenieCode gCode = GameGenieCode.Decode(this.Text);

                    textbox.Foreground = new SolidColorBrush(Colors.Black);

                    // Rewrites the text in the decoded code's own format, once, with the caret
                    // after it so typing goes on at the end. Input that Decode rejects is marked
                    // red and left as typed.
                    if (this.Text != gCode.ToString())
                    {
                        this.Text = gCode.ToString();
                        this.SelectionStart = this.Text.Length;
                    }
                }
                catch
                {
                    textbox.Foreground = new SolidColorBrush(Colors.Red);
                }
            }
        }
    }
}
