/*
 * Holds the editable state of one redline text style for WPF binding: bold and italic flags,
 * underline and strikethrough choices, and a text and highlight colour picked from fixed palettes.
 * Each setter that changes a value raises notifications for the display properties computed from
 * it (font weight, decoration name, line style, brushes) and then fires
 * SettingsChangedEventHandler. UpdateFromRedlineTextStyle loads a RedlineTextStyle, snapping
 * colours missing from the palette to the nearest palette entry. ToRedlineTextStyle builds a new
 * style back from the current selections. Until a colour is chosen, the colour getters fall back
 * to the first palette entry.
 */
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.WPF;
using static Lornetec.Culture.Settings;
using Brush = System.Windows.Media.Brush;
using Color = System.Drawing.Color;

namespace Lornetec.CompareTool.SettingsUi.RedlineSettings;

public class TextStyleSettingsViewModel : ObservableRecipient, IDisposable
{
    /// <summary>
    /// Raised with this instance as sender and EventArgs.Empty after a setting changes, so
    /// subscribers can react to edits.
    /// </summary>
    public EventHandler? SettingsChangedEventHandler;

    /// <summary>
    /// Bold and italic share this flags value; IsBold and IsItalic each read and toggle only their
    /// own bit.
    /// </summary>
    private TextEmphasis _emphasis;

    private ExclusiveSelection<UnderlineStyle> _underlineSelection = null!;

    private IList<IExclusiveOption<UnderlineStyle>> _underOptions = null!;

    private ExclusiveSelection<StrikethroughStyle> _strikethroughSelection = null!;

    private IList<IExclusiveOption<StrikethroughStyle>> _strikeOptions = null!;

    /// <summary>
    /// Stays null until a colour is assigned; SelectedTextColor then returns the first palette
    /// entry instead.
    /// </summary>
    private ColorInfo? _selectedTextColor;

    private HighlightColorInfo? _selectedHighlightColor;

    public TextStyleSettingsViewModel()
    {
        // The line selections must exist before DecorationName or LineStyle are read, and the
        // colour lists must exist before the colour getters run, since those getters call First on
        // the lists.
        InitialiseCollections();
        InitialiseColourLists();

        // No flags are set, so both IsBold and IsItalic start false.
        _emphasis = TextEmphasis.None;
    }

    private void DoSettingsChanged()
    {
        SettingsChangedEventHandler?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose()
    {
        // Nothing is released here; the call only suppresses finalization.
        GC.SuppressFinalize(this);
    }

    public string DecorationName
    {
        get
        {
            // Unset parts become null and WhereNotNull drops them, so bold alone with no italic
            // keeps only the bold label plus any non-null line names. If every part is null, the
            // default label is used instead.
            var boldName = IsBold ? Redline_Text_Bold : null;
            var italicName = IsItalic ? Redline_Text_Italic : null;

            var styleNames = new[]
                {boldName, italicName, _underlineSelection.DisplayName, _strikethroughSelection.DisplayName}
                .WhereNotNull();

            if (!styleNames.Any())
            {
                return Redline_DefaultAuthor_Default;
            }

            return styleNames.StringJoin(", ");
        }
    }

    public string FontWeight => IsBold ? "Bold" : "Normal";

    public string FontStyle => IsItalic ? "Italic" : "Normal";

    public LineStyle LineStyle => new(SelectedUnderline, SelectedStrikethrough);

    public bool IsBold
    {
        get => _emphasis.HasFlag(TextEmphasis.Bold);
        set
        {
            // For example, with _emphasis Italic, setting true gives Italic|Bold, and setting
            // false clears only the Bold bit, leaving Italic.
            var newEmphasis = value ? (_emphasis | TextEmphasis.Bold) : (_emphasis & ~TextEmphasis.Bold);
            // SetProperty returns false when the flags are unchanged, so a redundant set raises no
            // notifications and no SettingsChanged.
            if (!SetProperty(ref _emphasis, newEmphasis))
            {
                return;
            }

            // FontWeight and DecorationName are computed from the flags, so bindings need their
            // own notifications.
            OnPropertyChanged(nameof(FontWeight));
            OnPropertyChanged(nameof(DecorationName));
            DoSettingsChanged();
        }
    }

    public bool IsItalic
    {
        get => _emphasis.HasFlag(TextEmphasis.Italic);
        set
        {
            var newEmphasis = value ? (_emphasis | TextEmphasis.Italic) : (_emphasis & ~TextEmphasis.Italic);
            if (!SetProperty(ref _emphasis, newEmphasis))
            {
                return;
            }

            OnPropertyChanged(nameof(FontStyle));
            OnPropertyChanged(nameof(DecorationName));
            DoSettingsChanged();
        }
    }

    #region Line Properties

    /// <summary>
    /// Passed to the underline ExclusiveSelection as its change callback.
    /// </summary>
    private void OnSelectedLineStyleChanged()
    {
        OnPropertyChanged(nameof(LineStyle));
        OnPropertyChanged(nameof(DecorationName));
        DoSettingsChanged();
    }

    public IList<IExclusiveOption<UnderlineStyle>> UnderlineOptions
    {
        get => _underOptions;
        private set => _underOptions = value;
    }

    public UnderlineStyle SelectedUnderline
    {
        get => _underlineSelection.Selected;
        set
        {
            // An equal value returns early, so no notifications or SettingsChanged fire.
            if (_underlineSelection.Selected.Equals(value))
            {
                return;
            }

            _underlineSelection.Selected = value;

            OnPropertyChanged(nameof(LineStyle));
            OnPropertyChanged(nameof(DecorationName));
            DoSettingsChanged();
        }
    }

    #endregion

    #region Strikethrough Properties

    /// <summary>
    /// Passed to the strikethrough ExclusiveSelection as its change callback.
    /// </summary>
    private void OnStrikeOptionSelected()
    {
        OnPropertyChanged(nameof(LineStyle));
        OnPropertyChanged(nameof(DecorationName));
        DoSettingsChanged();
    }

    public IList<IExclusiveOption<StrikethroughStyle>> StrikethroughOptions
    {
        get => _strikeOptions;
        private set => _strikeOptions = value;
    }

    public StrikethroughStyle SelectedStrikethrough
    {
        get => _strikethroughSelection.Selected;
        set
        {
            if (_strikethroughSelection.Selected.Equals(value))
            {
                return;
            }

            _strikethroughSelection.Selected = value;

            OnPropertyChanged(nameof(LineStyle));
            OnPropertyChanged(nameof(DecorationName));
            DoSettingsChanged();
        }
    }

    #endregion

    private void InitialiseCollections()
    {
        // The current choices are read before the selections are replaced, so a rebuild keeps
        // them. On the first call from the constructor the fields are null, so None is used.
        var underline = _underlineSelection?.Selected ?? UnderlineStyle.None;
        var strikethrough = _strikethroughSelection?.Selected ?? StrikethroughStyle.None;

        _underlineSelection = new ExclusiveSelection<UnderlineStyle>(UnderlineStyle.None, OnSelectedLineStyleChanged,
                (UnderlineStyle.SingleLine, Redline_Text_Underline), (UnderlineStyle.DoubleLine, Redline_Text_DoubleUnderline))
            {
                Selected = underline,
            };
        // The options are copied into a list so bindings get a fixed collection.
        UnderlineOptions = _underlineSelection.ToList();

        _strikethroughSelection = new ExclusiveSelection<StrikethroughStyle>(StrikethroughStyle.None,
                OnStrikeOptionSelected, (StrikethroughStyle.SingleLine, Redline_Text_Strikethrough),
                (StrikethroughStyle.DoubleLine, Redline_Text_DoubleStrikethrough))
            {
                Selected = strikethrough,
            };
        StrikethroughOptions = _strikethroughSelection.ToList();
    }

    /// <summary>
    /// Fields are written directly, bypassing the setters, so no notifications or SettingsChanged
    /// fire here; the caller raises the notifications itself.
    /// </summary>
    private void SetSelectionsFromTextStyle(RedlineTextStyle value)
    {
        _emphasis = value.Emphasis;
        _underlineSelection.Selected = value.Underline;
        _strikethroughSelection.Selected = value.Strikethrough;
    }

    #region Colour Properties

    private void InitialiseColourLists()
    {
        // One ColorInfo per TextColorPalette value, in enum order.
        TextColorOptions = Enum.GetValues(typeof(TextColorPalette))
            .Cast<TextColorPalette>() // We could just cast directly, but i'd rather be a little safer
            .Select(ColorInfo.From)
            .ToList();

        // Highlight options come from the same palette enum.
        HighlightColorOptions = Enum.GetValues(typeof(TextColorPalette))
            .Cast<TextColorPalette>()
            .Select(HighlightColorInfo.From)
            .ToList();

        // With no colour stored yet, SelectedTextColor is the first option, so this stores an
        // explicit selection from the list. ARGB is compared rather than Color equality, which
        // also looks at colour names.
        var textDefault = TextColorOptions.FirstOrDefault(m => m.Color.ToArgb() == SelectedTextColor.Color.ToArgb());
        if (textDefault is not null)
        {
            SelectedTextColor = textDefault;
        }

        // Unlike the text colour, this compares the nullable colours with the equality operator.
        var highlightDefault = HighlightColorOptions.FirstOrDefault(m => m.Color == SelectedHighlightColor.Color);
        if (highlightDefault is not null)
        {
            SelectedHighlightColor = highlightDefault;
        }
    }

    public IList<ColorInfo> TextColorOptions { get; private set; } = null!;

    public ColorInfo SelectedTextColor
    {
        // First throws if the list is empty.
        get => _selectedTextColor ?? TextColorOptions.First();

        set
        {
            if (!SetProperty(ref _selectedTextColor, value))
            {
                return;
            }

            OnPropertyChanged(nameof(SelectedColorBrush));
            DoSettingsChanged();
        }
    }

    public Brush SelectedColorBrush => SelectedTextColor.Brush;

    public IList<HighlightColorInfo> HighlightColorOptions { get; private set; } = null!;

    public HighlightColorInfo SelectedHighlightColor
    {
        get => _selectedHighlightColor ?? HighlightColorOptions.First();

        set
        {
            // Uses reference comparison, so a different instance with the same colour still counts
            // as a change. Notifications are raised by hand because SetProperty is not used.
            if (ReferenceEquals(_selectedHighlightColor, value))
            {
                return;
            }

            _selectedHighlightColor = value;

            OnPropertyChanged(nameof(SelectedHighlightBrush));
            OnPropertyChanged(nameof(SelectedHighlightColor));
            DoSettingsChanged();
        }
    }

    public Brush? SelectedHighlightBrush => SelectedHighlightColor.Brush;

    /// <summary>
    /// An exact ARGB match is tried first. Otherwise the closest palette colour is chosen, and the
    /// option carrying that colour is selected.
    /// </summary>
    private void UpdateTextColourSelection(Color value)
    {
        var foundColour = TextColorOptions.FirstOrDefault(opt => opt.Color.ToArgb() == value.ToArgb());
        if (foundColour is not null)
        {
            this.SelectedTextColor = foundColour;
            return;
        }

        // Custom colour scenario, try to match using perceptual distance:
        var nearestNeighbour = value.NearestNeighbour(TextColorOptions.Select(opt => opt.Color));
        // First expects NearestNeighbour to return one of the candidate colours; it throws if no
        // option has that ARGB value.
        this.SelectedTextColor = TextColorOptions.First(opt => opt.Color.ToArgb() == nearestNeighbour.ToArgb());
    }

    private void UpdateHighlightSelection(Color? highlightColor)
    {
        // Find the presently-selected colour (or default):
        var foundColour =
            HighlightColorOptions.FirstOrDefault(opt =>
                opt.Color == highlightColor);
        if (foundColour is not null)
        {
            this.SelectedHighlightColor = foundColour;
            return;
        }

        // Custom colour situation, probably returning from security settings, or settings imported from CT 4.8:
        Assert.That(highlightColor.HasValue, "null colour should have matched with auto/default entry");

        var value = highlightColor.Value;
        // Options without a colour are left out of the candidates.
        var nearest = value.NearestNeighbour(HighlightColorOptions.Select(opt => opt.Color).WhereNotNull().Select(c => c.Value));

        var nearestColor = HighlightColorOptions.First(opt => opt.Color == nearest);
        this.SelectedHighlightColor = nearestColor;
    }

    #endregion

    // Toggle-buttons / Menu-item checkboxes don't clearly data-bind
    public RedlineTextStyle ToRedlineTextStyle()
    {
        // Colours come from the palette selections, so a custom colour that was loaded is written
        // back as its nearest palette match.
        return new RedlineTextStyle()
        {
            TextColor = SelectedTextColor.Color,
            HighlightColour = SelectedHighlightColor?.Color,
            Emphasis = _emphasis,
            Underline = SelectedUnderline,
            Strikethrough = SelectedStrikethrough,
        };
    }

    public void UpdateFromRedlineTextStyle(RedlineTextStyle? style)
    {
        // A null style leaves every setting unchanged.
        if (style is null)
        {
            return;
        }

        // Bold, italic and line choices are loaded without SettingsChanged. The two colour updates
        // below go through setters and fire it if their selection changes.
        SetSelectionsFromTextStyle(style);
        OnPropertyChanged(nameof(IsBold));
        OnPropertyChanged(nameof(IsItalic));
        OnPropertyChanged(nameof(FontWeight));
        OnPropertyChanged(nameof(FontStyle));
        OnPropertyChanged(nameof(SelectedUnderline));
        OnPropertyChanged(nameof(SelectedStrikethrough));
        OnPropertyChanged(nameof(LineStyle));
        OnPropertyChanged(nameof(DecorationName));
        // A missing text colour is treated as black, then matched to the palette.
        UpdateTextColourSelection(style.TextColor ?? Color.Black);
        UpdateHighlightSelection(style.HighlightColour);
    }
}
