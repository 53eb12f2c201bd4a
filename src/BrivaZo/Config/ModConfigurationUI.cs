using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrivaZo.Config
{
    /// <summary>
    /// The settings menu: one labelled row per option, then a search over the game's text whose
    /// results are listed as rows under it.
    /// </summary>
    public class ModConfigurationUI : MenuWindow
    {
        /// <summary>
        /// Latest instance; Awake destroys the previous component when a new one is created.
        /// </summary>
        public static ModConfigurationUI Instance;
        private bool _visible = false;

        private GameObject _menu;
        private RectTransform _content;
        private readonly List<Action> _refreshRows = new();
        private readonly List<GameObject> _searchResults = new();

        private const float RowWidth = 720f;
        private const float RowHeight = 36f;
        private const float RowSpacing = 4f;
        /// <summary>
        /// The label takes this share of a row's width; the controls share the rest.
        /// </summary>
        private const float LabelShare = 0.4f;

        private void Awake()
        {
            if (Instance != null) Destroy(Instance);
            Instance = this;
            DontDestroyOnLoad(gameObject);

            CreateMenu();
            StartClosed();
        }

        public void Init(List<Option> options)
        {
            foreach (var option in options)
                _refreshRows.Add(CreateOptionRow(option).Refresh);

            var search = CreateInputField(CreateRow("Search Text"), 0f, 1f);
            search.onEndEdit.AddListener(ShowSearchResults);
        }

        public void ToggleMenu()
        {
            _visible = !_visible;

            if (_visible)
            {
                // The settings may have changed outside the menu since it was last open.
                foreach (var refresh in _refreshRows)
                    refresh();
                _menu.SetActive(true);
                Open();
            }
            else
            {
                _menu.SetActive(false);
                Close();
            }
        }

        /// <summary>
        /// Replaces the last results with a row for each text of the current language that holds the
        /// search. An empty search lists none.
        /// </summary>
        private void ShowSearchResults(string search)
        {
            foreach (var row in _searchResults)
                Destroy(row);
            _searchResults.Clear();

            if (string.IsNullOrEmpty(search))
                return;

            foreach (var option in Plugin.ConfigurationHandler.FindTextOptions(search))
            {
                var (row, refresh) = CreateOptionRow(option);
                refresh();
                _searchResults.Add(row);
            }
        }

        /// <summary>
        /// A change in a control writes the option's entry; the returned action shows the entry's
        /// value again.
        /// </summary>
        private (GameObject Row, Action Refresh) CreateOptionRow(Option option)
        {
            var row = CreateRow(option.Label);
            Action refresh = null;

            switch (option.Kind)
            {
                case Option.OptionKind.Bool:
                    var toggle = CreateControl<Toggle>(row, 0f, 1f);
                    toggle.graphic = CreatePart<Image>(toggle.gameObject, "Checkmark");
                    toggle.onValueChanged.AddListener(isOn => option.Flag.Value = isOn);
                    refresh = () => toggle.isOn = option.Flag.Value;
                    break;

                case Option.OptionKind.Int:
                case Option.OptionKind.Colour:
                    // A colour gets one slider per channel, side by side.
                    float share = 1f / option.Numbers.Length;
                    for (int i = 0; i < option.Numbers.Length; i++)
                    {
                        var entry = option.Numbers[i];
                        var slider = CreateControl<Slider>(row, i * share, (i + 1) * share);
                        slider.fillRect = CreatePart<Image>(slider.gameObject, "Fill").GetComponent<RectTransform>();
                        slider.minValue = option.Min;
                        slider.maxValue = option.Max;
                        slider.wholeNumbers = true;
                        slider.onValueChanged.AddListener(value => entry.Value = Mathf.RoundToInt(value));
                        refresh += () => slider.value = entry.Value;
                    }
                    break;

                default:
                    // Control paths and game texts are typed. A text is saved to its file at once,
                    // since that file is not saved on every change.
                    var field = CreateInputField(row, 0f, 1f);
                    field.onEndEdit.AddListener(text =>
                    {
                        option.Text.Value = text;
                        if (option.Kind == Option.OptionKind.String)
                            Plugin.ConfigurationHandler.SaveTextConfiguration();
                    });
                    refresh = () => field.text = option.Text.Value;
                    break;
            }

            return (row, refresh);
        }

        /// <summary>
        /// Builds the overlay hierarchy: canvas &gt; panel, whose grid stacks the rows from the top.
        /// It starts hidden.
        /// </summary>
        private void CreateMenu()
        {
            _menu = new GameObject(
                "Menu",
                typeof(RectTransform),
                typeof(Canvas),
                typeof(CanvasScaler),
                typeof(GraphicRaycaster)
            );

            _menu.transform.SetParent(transform, false);

            var canvas = _menu.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Above the scoreboard, which uses 100.
            canvas.sortingOrder = 101;

            var scaler = _menu.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);

            var panel = new GameObject(
                "Panel",
                typeof(RectTransform),
                typeof(Image),
                typeof(GridLayoutGroup),
                typeof(ContentSizeFitter)
            );

            panel.transform.SetParent(_menu.transform, false);
            panel.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.75f);

            _content = panel.GetComponent<RectTransform>();
            // Anchored at the top centre, so the panel grows downward as rows are added.
            _content.anchorMin = new Vector2(0.5f, 1f);
            _content.anchorMax = new Vector2(0.5f, 1f);
            _content.pivot = new Vector2(0.5f, 1f);
            _content.anchoredPosition = new Vector2(0f, -100f);
            _content.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, RowWidth);

            var grid = panel.GetComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2(RowWidth, RowHeight);
            grid.spacing = new Vector2(RowSpacing, RowSpacing);
            grid.startCorner = GridLayoutGroup.Corner.UpperLeft;
            grid.startAxis = GridLayoutGroup.Axis.Horizontal;
            grid.childAlignment = TextAnchor.UpperLeft;
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = 1;

            var fitter = panel.GetComponent<ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            _menu.SetActive(false);
        }

        /// <summary>
        /// A row is named after its label, which fills the left part of it.
        /// </summary>
        private GameObject CreateRow(string label)
        {
            var row = new GameObject(label, typeof(RectTransform));
            row.transform.SetParent(_content, false);

            var text = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI));
            text.transform.SetParent(row.transform, false);
            Place(text, 0f, LabelShare);

            var labelText = text.GetComponent<TextMeshProUGUI>();
            labelText.text = label;
            labelText.fontSize = 20;
            labelText.alignment = TextAlignmentOptions.Left;
            return row;
        }

        /// <summary>
        /// The control fills the part of the row right of the label between from and to, given as
        /// shares of that part.
        /// </summary>
        private static T CreateControl<T>(GameObject row, float from, float to) where T : Component
        {
            var control = new GameObject(typeof(T).Name, typeof(RectTransform), typeof(Image), typeof(T));
            control.transform.SetParent(row.transform, false);
            Place(control, LabelShare + (1f - LabelShare) * from, LabelShare + (1f - LabelShare) * to);
            control.GetComponent<Image>().color = new Color(0.25f, 0.25f, 0.25f, 1f);
            return control.GetComponent<T>();
        }

        private static TMP_InputField CreateInputField(GameObject row, float from, float to)
        {
            var field = CreateControl<TMP_InputField>(row, from, to);
            field.textComponent = CreatePart<TextMeshProUGUI>(field.gameObject, "Text");
            field.textComponent.fontSize = 18;
            return field;
        }

        /// <summary>
        /// A child that fills its parent: a control's check mark, fill or text.
        /// </summary>
        private static T CreatePart<T>(GameObject parent, string name) where T : Component
        {
            var part = new GameObject(name, typeof(RectTransform), typeof(T));
            part.transform.SetParent(parent.transform, false);
            Place(part, 0f, 1f);
            return part.GetComponent<T>();
        }

        private static void Place(GameObject gameObject, float left, float right)
        {
            var rect = gameObject.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(left, 0f);
            rect.anchorMax = new Vector2(right, 1f);
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }
    }
}
