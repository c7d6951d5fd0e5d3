#region using

using System.Collections.Generic;
using ZensaLor;
using UnityEngine;

#endregion

/// <summary>
/// Tutorial step generic skill.
/// </summary>
public class TutorialStepGenericSkill : TutorialStep
{
    #region Exposed to inspector

    /// <summary>
    /// Tutorial type.
    /// </summary>
    public TutorialController.TutorialType _tutorialType;

    /// <summary>
    /// The type of skill associated.
    /// </summary>
    public ItemType _skill;

    /// <summary>
    /// Override for the default skill-sequence combo.
    /// </summary>
    public string _comboSequenceOverride;

    /// <summary>
    /// Widget buttons that will be instantiated on runtime.
    /// </summary>
    public Transform _buttonParent;

    /// <summary>
    /// Divider widget template.
    /// </summary>
    public UIWidget _dividerTemplate;

    /// <summary>
    /// Distance between each divided element.
    /// </summary>
    public Vector2 _dividerMargin;

    /// <summary>
    /// Attack button template that will be instantiated.
    /// </summary>
    public UIWidget _buttonAttackTemplate;

    /// <summary>
    /// Jump button template that will be instantiated.
    /// </summary>
    public UIWidget _buttonJumpTemplate;

    /// <summary>
    /// Label hold template that will be instantiated.
    /// </summary>
    public UILabel _labelHoldTemplate;

    //--------------------------------------

    
    /// <summary>
    /// Widgets for phone screens.
    /// By reference or instantiated on runtime.
    /// </summary>
    public UIWidget[] _buttons;

    #endregion

    #region Statics

    /// <summary>
    /// Whether the label hold template has been localized.
    /// Needed to prevent widget localization from non-doing-stuff.
    /// </summary>
    private static bool _hasLocalizedLabelHoldTemplate = false;

    #endregion

    #region Member variables

    private string _comboSequence;
    private bool _inputLocked;

    /// <summary>
    /// Latest highlighted widget index.
    /// </summary>
    private int _lastHighlightedWidgetIndex = -1;

    #endregion

    //--------------------------------------

    #region Unity lifecycle

    /// <summary>
    /// Awakes this .
    /// </summary>
    public override void Awake()
    {
        if (string.IsNullOrEmpty(_title.text))
        {
            _title.text = _skill.GetName();
        }

        // Generate-buttons that will show the combo and hide all but the template buttons
        _comboSequence = string.IsNullOrEmpty(_comboSequenceOverride) ? _skill.GetComboSequence() : _comboSequenceOverride;

        if (_hasLocalizedLabelHoldTemplate == false)
        {
            _labelHoldTemplate.LocalizeText("LABEL_TUTORIAL_BUTTON_HOLD");
            _hasLocalizedLabelHoldTemplate = true;
        }

        GenerateButtonsForSequence(_comboSequence);
        base.Awake();
    }

    #endregion

    //--------------------------------------

    #region Class implementation

    /// <summary>
    /// Generates the buttons for sequence.
    /// Must have all widgets referenced to button-parent for this to go through..
    /// </summary>
    /// <param name="comboSequence">Combo sequence.</param>
    private void GenerateButtonsForSequence(string comboSequence)
    {
        // Calculate total length first
        var comboSequenceArray = comboSequence.ToCharArray();
        var holderLength = 0f;
        for (var i = 0; i < comboSequenceArray.Length; i++)
        {
            if (i > 0 && i < comboSequenceArray.Length)
            {
                holderLength += _dividerMargin.x;
            }

            var sequenceCharacter = comboSequenceArray[i];
            var isCapitalCase = char.ToLower(sequenceCharacter) == sequenceCharacter;
            var buttonWidget = char.ToUpper(sequenceCharacter) == 'A' ? _buttonJumpTemplate : _buttonAttackTemplate;

            holderLength += buttonWidget.transform.localScale.x;
            if (isCapitalCase)
            {
                // Only lower case will require an additional hold length + divider
                holderLength += _labelHoldTemplate.CalculateScaledRelativeSize().x + _dividerMargin.x/4f /* extra hold identifier spacing*/;
            }
        }

        var widgets = new List<UIWidget>();

        var positionX = 0f - holderLength/2f;
        var dividerGapLength = (_dividerMargin.x - _dividerTemplate.transform.localScale.x)/2f;
        for (var i = 0; i < comboSequenceArray.Length; i++)
        {
            if (i > 0 && i < comboSequenceArray.Length)
            {
                // Append divider
                positionX += dividerGapLength;
                InstantiateWidget(_dividerTemplate, ref positionX, _buttonParent);
                positionX += dividerGapLength;
            }

            var sequenceCharacter = comboSequenceArray[i];
            var isCapitalCase = char.ToLower(sequenceCharacter) == sequenceCharacter;
            var buttonWidget = char.ToUpper(sequenceCharacter) == 'A' ? _buttonJumpTemplate : _buttonAttackTemplate;

            // Set buttons (both attack/jump) on phone-screen
            var instantiatedButtonWidget = InstantiateWidget(buttonWidget, ref positionX, _buttonParent);
            widgets.Add(instantiatedButtonWidget);

            if (isCapitalCase)
            {
                // Only lower case will require an additional hold length + divider
                positionX += _dividerMargin.x/4f /* extra hold identifier spacing*/;
                InstantiateWidget(_labelHoldTemplate, ref positionX, _buttonParent);
            }
        }

        _buttons = widgets.ToArray();
    }

    /// <summary>
    /// Instantiates and manages widget-position.
    /// </summary>
    /// <returns>The widget.</returns>
    /// <param name="template">Template.</param>
    /// <param name="positionX">Position x.</param>
    /// <param name="parent">Parent.</param>
    private UIWidget InstantiateWidget(UIWidget template, ref float positionX, Transform parent)
    {
        var config = template.DuplicateWidget();
        config.transform.parent = parent;
        config.gameObject.SetActive(true);

        var widthHalf = (config is UILabel ? ((UILabel) config).CalculateScaledRelativeSize().x : config.transform.localScale.x)/2f;
        positionX += widthHalf;
        config.transform.SetLocalPosition(Mathf.RoundToInt(positionX) + 0.5f, 0.5f, 0);
        positionX += widthHalf;

        return config;
    }

    #endregion

    //--------------------------------------

    #region TutorialStep implementation

    /// <summary>
    /// Gets the type of the tutorial.
    /// </summary>
    /// <value>The type of the tutorial.</value>
    public override TutorialController.TutorialType TutorialType
    {
        get { return _tutorialType; }
    }

    /// <summary>
    /// Reset this instance.
    /// </summary>
    protected override void Reset()
    {
        base.Reset();

        Log.Debug(this, "Resetting...");
        if (_inputLocked)
        {
            ComboInput.instance.ClearComboSequence();
        }

        _inputLocked = false;
        _lastHighlightedWidgetIndex = -1;
    }

    /// <summary>
    /// Wires the event handlers.
    /// </summary>
    protected override void WireEventHandlers()
    {
        base.WireEventHandlers();

        ComboInput.OnComboEntered += ComboInput_OnComboEntered;
        ComboInput.OnComboSequenceChanged += ComboInput_OnComboSequenceChanged;
    }

    /// <summary>
    /// Unwires the event handlers.
    /// </summary>
    protected override void UnwireEventHandlers()
    {
        base.UnwireEventHandlers();

        ComboInput.OnComboEntered -= ComboInput_OnComboEntered;
        ComboInput.OnComboSequenceChanged -= ComboInput_OnComboSequenceChanged;
    }

    #endregion

    #region Event handlers

    /// <summary>
    /// Occurs when combo-input entered a skill-trigger.
    /// </summary>
    /// <param name="skill">skill that has been entered.</param>
    private void ComboInput_OnComboEntered(ItemType skill)
    {
        if (skill != _skill || IsFadingOut)
        {
            return;
        }

        _inputLocked = true;
        HighlightWidgets(null, _buttons[_buttons.Length - 1]);

        ActionUtils.CallDelayed(this, ComboInput.instance._maxTapInterval, () =>
                                                                               {
                                                                                   if (!gameObject.activeInHierarchy)
                                                                                   {
                                                                                       return;
                                                                                   }

                                                                                   CompleteStep();

                                                                                   if (!IsComplete)
                                                                                   {
                                                                                       Reset();
                                                                                   }
                                                                               });
    }

    /// <summary>
    /// Occurs when combo-input button sequence buffer has changed.
    /// </summary>
    /// <param name="enteredComboSequence">combo-sequence, if empty it means invalid gesture.</param>
    private void ComboInput_OnComboSequenceChanged(string enteredComboSequence)
    {
        if (_inputLocked)
        {
            return;
        }

        if (string.IsNullOrEmpty(enteredComboSequence))
        {
            // Invalid combo
            Reset();
            return;
        }
        if (enteredComboSequence == _comboSequence)
        {
            // Do not highlight if the whole sequence has been completed
            return;
        }

        if (_lastHighlightedWidgetIndex + 1 < _comboSequence.Length)
        {
            _lastHighlightedWidgetIndex++;
        }
        var segmentToCheck = _comboSequence.Substring(0, _lastHighlightedWidgetIndex + 1);

        if (_lastHighlightedWidgetIndex + 1 == _comboSequence.Length && enteredComboSequence.EndsWith(segmentToCheck))
        {
            // Do not highlight more than available buttons
        }
        else if (enteredComboSequence.EndsWith(segmentToCheck))
        {
            // Highlight one button
            HighlightWidgets(null, _buttons[_lastHighlightedWidgetIndex]);
        }
        else
        {
            // Reset due invalid combo sequence
            Reset();
        }
    }

    #endregion
}
