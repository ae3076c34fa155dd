using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace VelmeTo;

public partial class ucTextboxBytes : UserControl
{
    private bool _suppressChange = false;
    private readonly DispatcherTimer _errorTimer;
    private bool _pendingShowError;
    /// <summary>
    /// Stops OnTextChanged from reformatting while this control writes Text itself.
    /// </summary>
    private bool _suppressExternalUpdate = false;

    public ucTextboxBytes()
    {
        InitializeComponent();

        // Short delay so a half-typed byte does not flash the error icon on every keystroke.
        _errorTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(200)
        };
        _errorTimer.Tick += ErrorTimer_Tick;
    }

    // ============= Logica di errore ===============

    private void ErrorTimer_Tick(object sender, EventArgs e)
    {
        _errorTimer.Stop();

        // Controlla se la lunghezza della stringa (senza spazi) è dispari:
        // se sí, mostra errorIcon
        string raw = new string(txtHex.Text.Where(IsHexChar).ToArray())
                        .ToUpperInvariant();

        // The icon shows only if the hex digit count is still odd when the timer fires and the
        // text never became even in between.
        if (raw.Length > 0 && (raw.Length % 2 != 0))
        {
            if (_pendingShowError)
            {
                errorIcon.Visibility = Visibility.Visible;
            }
        }

        _pendingShowError = false;
    }

    // =============== DependencyProperty: Text ===============
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(
            nameof(Text),
            typeof(string),
            typeof(ucTextboxBytes),
            new FrameworkPropertyMetadata(
                string.Empty,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnTextChanged));

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ucTextboxBytes uc && !uc._suppressExternalUpdate)
        {
            uc.UpdateTextBoxFromProperty();
        }
    }

    public int MaxBytesLength
    {
        get => (int)GetValue(MaxBytesLengthProperty);
        set => SetValue(MaxBytesLengthProperty, value);
    }

    public static readonly DependencyProperty MaxBytesLengthProperty =
        DependencyProperty.Register(
            nameof(MaxBytesLength),
            typeof(int),
            typeof(ucTextboxBytes),
            new PropertyMetadata(256, OnMaxBytesLengthChanged));

    private static void OnMaxBytesLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ucTextboxBytes uc && e.NewValue is int maxBytes)
        {
            // Two digits per byte plus one separating space between bytes, e.g. 256 bytes gives
            // 512 + 255 = 767 characters.
            int maxLen = maxBytes * 2 + Math.Max(0, maxBytes - 1);
            uc.txtHex.MaxLength = maxLen;
        }
    }

    // =============== Gestione testo in input ===============
    private void txtHex_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Ignores the TextChanged raised by this handler's own reformatting.
        if (_suppressChange) return;

        // 1) Estrai solo i caratteri esadecimali e uppercase
        string raw = new string(txtHex.Text.Where(IsHexChar).ToArray())
                        .ToUpperInvariant();

        // 2) Limita a MaxBytesLength (raw.Length <= MaxBytesLength * 2)
        if (raw.Length > (MaxBytesLength * 2))
        {
            // Extra digits past MaxBytesLength*2 are dropped from the end.
            raw = raw.Substring(0, MaxBytesLength * 2);
        }

        // 3) Inserisci uno spazio ogni 2 caratteri
        //    es. "1234" => "12 34"
        //    ma con Regex spezzo in coppie:
        string formatted = string.Join(" ",
            Regex.Matches(raw, @"\w{1,2}").Cast<Match>().Select(m => m.Value));

        // 4) Se ci sono un numero dispari di caratteri => errore
        //    Esempio: "123" => formatted = "12 3", raw.Length = 3 => dispari
        if ((raw.Length > 0) && (raw.Length % 2 != 0))
        {
            // allora attiva timer di 1/5 di secondo
            // se, allo scadere, raw ancora dispari => mostra errorIcon
            if (errorIcon.Visibility != Visibility.Visible && !_errorTimer.IsEnabled)
            {
                // Starts only one pending check; further odd keystrokes while it is running do not
                // restart it.
                _pendingShowError = true;
                _errorTimer.Start();
            }
        }
        else
        {
            // se la stringa ora è pari, spegni l’icona d’errore
            _errorTimer.Stop();
            errorIcon.Visibility = Visibility.Collapsed;
            _pendingShowError = false;
        }

        // 5) Se la stringa formattata è diversa, applica trasformazioni e sposta il caret
        if (txtHex.Text != formatted)
        {
            // The caret is saved as a count of non-space characters so it stays on the same digit
            // after spaces move.
            int oldCaretIndex = GetCaretIndex(txtHex.Text, txtHex.CaretIndex);

            _suppressChange = true;
            // Setting Text fires TextChanged again; the flag makes that nested call return at
            // once.
            txtHex.Text = formatted;

            // Riposiziona caret “logico”
            txtHex.CaretIndex = GetFormattedCaretIndex(formatted, oldCaretIndex);
            _suppressChange = false;
        }

        // 6) Aggiorna la DependencyProperty `Text` se effettivamente cambia
        //    (NB: bisogna evitare loop di update, vedi metodo UpdateTextBoxFromProperty)
        _suppressExternalUpdate = true;
        // Writes back the formatted value, so bound sources always receive spaced uppercase hex.
        Text = formatted;
        _suppressExternalUpdate = false;
    }



    // =============== Aggiornamento testo da Property ===============
    private void UpdateTextBoxFromProperty()
    {
        // Quando la Dependency Property `Text` cambia da XAML, formattiamo
        // applicando il matching a coppie.
        string raw = new string((Text ?? string.Empty).Where(IsHexChar).ToArray())
                        .ToUpperInvariant();

        string formatted = string.Join(" ",
           Regex.Matches(raw, @"\w{1,2}").Cast<Match>().Select(m => m.Value));

        if (txtHex.Text != formatted)
        {
            _suppressChange = true;
            txtHex.Text = formatted;
            // An update from outside the control places the caret at the end.
            txtHex.CaretIndex = formatted.Length;
            _suppressChange = false;
        }
    }

    private bool IsHexChar(char c) =>
    (c >= '0' && c <= '9') || (c >= 'A' && c <= 'F') || (c >= 'a' && c <= 'f');

    // Calcola l’indice “logico” del caret in base ai caratteri effettivi (escludendo spazi)
    private int GetCaretIndex(string text, int caretPos)
        => text.Take(caretPos).Count(c => !char.IsWhiteSpace(c));

    // Riposiziona il caret nel formatted text
    private int GetFormattedCaretIndex(string formatted, int rawCaret)
    {
        // Walks forward until rawCaret non-space characters are passed, e.g. formatted "12 34"
        // with rawCaret 3 returns 4, just after the '3'.
        int countRaw = 0, newPos = 0;
        while (newPos < formatted.Length && countRaw < rawCaret)
        {
            if (!char.IsWhiteSpace(formatted[newPos])) countRaw++;
            newPos++;
        }
        return newPos;
    }
}
