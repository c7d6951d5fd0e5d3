/*
 * Builds one help row for a skill: its level-0 name and icon, a locked or unlocked background
 * colour and, once the skill is purchased, a row of button widgets showing its input sequence. The
 * buttons are cloned from prefab widgets and laid out from right to left, starting just right of
 * the locked label. They are created only once per row.
 */
using UnityEngine;
using System;

/// <summary>
/// Shows an information panel explaining how to use the attack skills, including a button sequence and flavor text. This panel is scrollable.
/// </summary>
public class SkillHelpDisplay : MonoBehaviour, IScrollableMenuElement
{
    public UISprite _buttonJumpPrefab;
    public UISprite _buttonAttackPrefab;
    public UISprite _buttonDividerPrefab;
    public UILabel _labelHoldPrefab;

    public Vector2 _iconMaxDimensions = new Vector2(55f, 55f);
    public UISprite _background;
    public UILabel _labelName;
    public UILabel _labelLocked;
    public UISprite _icon;
    public UISprite _iconBackground;

    public Color _colorUnlocked;
    public Color _colorLocked;

    public float Height
    {
        get
        {
            return _background.transform.localScale.y;
        }
    }

    private ItemType _skill;
    public void Initialize(ItemType skill)
    {
        _skill = skill;
        // The hold label prefab is shared, so a static flag localizes it only once across all
        // rows.
        if(!_hasLocalizedLabelHoldPrefab)
        {
            _labelHoldPrefab.LocalizeText("LABEL_TUTORIAL_BUTTON_HOLD");
            _hasLocalizedLabelHoldPrefab = true;
        }
        Refresh();
    }

    public void Refresh()
    {
        ItemTypeData skillData = _skill.GetData();
        _labelName.text = skillData.Levels[0].Name;
        _icon.ChangeSprite(skillData.Levels[0].Icon, _iconMaxDimensions);

        bool isUnlocked = PurchaseManager.instance.GetIsPurchased(_skill);
        _background.color = isUnlocked ? _colorUnlocked : _colorLocked;

        _labelLocked.gameObject.SetActive(!isUnlocked);

        // Buttons appear on the first Refresh that finds the skill purchased, and are not removed
        // if it later reads as locked.
        if(isUnlocked && !_buttonsHaveBeenInstantiated)
        {
            InstantiateSkillButtons(_skill);
            _buttonsHaveBeenInstantiated = true;
        }
    }

    private bool _buttonsHaveBeenInstantiated;

    private void InstantiateSkillButtons(ItemType skill)
    {
        float buttonOffset = 10f;
        float x = _labelLocked.transform.localPosition.x + 5f;

        bool needsDivider = false;
        char[] sequence = GetSkillComboSequence(skill);
        // Walks the sequence backwards because widgets are placed leftwards, so the first input
        // ends up leftmost. Example "Ab": 'b' places the hold label, then an attack button to its
        // left, then a divider, then the jump button for 'A'.
        for(int i = sequence.Length - 1; i > -1; i--)
        {
            if (needsDivider)
            {
                InstantiateWidget(_buttonDividerPrefab, ref x, base.transform);
                x -= buttonOffset;
            }
            
            char buttonType = sequence[i];
            // Any character that ToLower leaves unchanged, so lowercase letters and non-letters,
            // marks a hold input.
            bool isHoldButton = Char.ToLower(buttonType) == buttonType;
            if(isHoldButton)
            {
                InstantiateWidget(_labelHoldPrefab, ref x, base.transform);
                x -= buttonOffset / 4f;
            }
            // 'A' or 'a' uses the jump prefab; every other character uses the attack prefab.
            UIWidget buttonPrefab = Char.ToUpper(buttonType) == 'A' ? _buttonJumpPrefab : _buttonAttackPrefab;
            InstantiateWidget(buttonPrefab, ref x, base.transform);
            x -= buttonOffset;
            needsDivider = true;
        }
    }

    private UIWidget InstantiateWidget(UIWidget template, ref float positionX, Transform parent)
    {
        UIWidget newWidget = template.DuplicateWidget();
        newWidget.transform.parent = parent;
        newWidget.gameObject.SetActive(true);

        // Half the widget's width: labels use their measured size, other widgets their x scale.
        float padding = (newWidget is UILabel ? ((UILabel)newWidget).CalculateScaledRelativeSize().x : newWidget.transform.localScale.x) / 2f;
        positionX -= padding;

        // Example: a cursor at 100 with width 40 puts the centre at 80.5 and leaves the cursor at
        // 60. The y position is the locked label's y plus the template's own y offset.
        newWidget.transform.SetLocalPosition(Mathf.RoundToInt(positionX) + .5f, _labelLocked.transform.localPosition.y + template.transform.localPosition.y, 0f); //int would be better, but we want the final result to be a half pixel offset

        positionX -= padding;

        return newWidget;
    }

    private char[] GetSkillComboSequence(ItemType skill)
    {
        if(skill == ItemType.SkillHammerChopAttack)
        {
            return new char[] { 'A', 'A', 'A' };
        }
        else if(skill == ItemType.SkillDoubleJump)
        {
            return new char[] { 'A', 'A' };
        }
        else
        {
            return skill.GetComboSequence().ToCharArray();
        }
    }

    private static bool _hasLocalizedLabelHoldPrefab = false;
    #region IScrollableMenuElement implementation

    Transform IScrollableMenuElement.transform { get { return transform; } }
    GameObject IScrollableMenuElement.gameObject { get { return gameObject; } }
    string IScrollableMenuElement.name { get { return name; } set { name = value; } }

    #endregion
}
