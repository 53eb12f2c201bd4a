/*
 * Builds a screen-space scoreboard in code and fills it with one row per player, driven by a list
 * of columns. Each column pairs a header with a function that turns a player into text. Awake
 * creates the canvas, registers the four built-in columns in display order and starts closed.
 * ToggleMenu opens the board only on the master client and rebuilds every cell each time it opens.
 * Scores come from the mushroom, spore and frisbee trackers, and each row's text is tinted by that
 * player's NameColour property.
 */
using BrivaZo.Patches;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrivaZo.Scoreboard
{
    public class ScoreboardUI : MenuWindow
    {
        /// <summary>
        /// Holds the most recently awakened instance; a newer one destroys the previous component
        /// before it takes over.
        /// </summary>
        public static ScoreboardUI Instance;
        /// <summary>
        /// Flipped by ToggleMenu and cleared by CloseMenu.
        /// </summary>
        private bool _visible = false;

        private GameObject _scoreboard;
        private RectTransform _content;
        private GridLayoutGroup _grid;

        private const float CellWidth = 220f;
        private const float CellHeight = 32f;
        private const float CellSpacing = 4f;

        private class Column
        {
            public string Header;
            public Func<Player, string> GetValue;

            public Column(string header, Func<Player, string> getValue)
            {
                Header = header;
                GetValue = getValue;
            }
        }

        /// <summary>
        /// Column order is display order, because the grid fills left to right with one cell per
        /// column in each row.
        /// </summary>
        private readonly List<Column> _columns = new();

        private void Awake()
        {
            // Destroy(Instance) removes the old component only, not its GameObject.
            if (Instance != null) Destroy(Instance);
            Instance = this;
            DontDestroyOnLoad(gameObject);

            CreateScoreboard();
            AddColumn("Player", player => player.character.characterName);
            AddColumn("Mushroom Bounces", player => MushroomBounceCounter.GetBounceCount(player.view.Owner).ToString());
            AddColumn("Bombshrooms", player => JungleMushroomSporeExplosionCounter.GetExplosionCount(player.view.Owner).ToString());
            // A player with no frisbee score shows "-".
            AddColumn("Farthest Frisbee", player => (TargetFlag.GetFrisbeeScore(player.view.Owner)?.ToString() ?? "-"));
            StartClosed();
        }

        public void ToggleMenu()
        {
            // Any client that is not the master ends up closed, whatever _visible held.
            if (!PhotonNetwork.IsMasterClient)
            {
                CloseMenu();
                return;
            }

            _visible = !_visible;

            if (_visible)
            {
                // Cells are rebuilt before the board is shown, so the values are current at the
                // moment it opens.
                RefreshScoreboard();
                _scoreboard.SetActive(true);
                Open();
            }
            else
            {
                CloseMenu();
            }
        }

        public void CloseIfNotHost()
        {
            if (!PhotonNetwork.IsMasterClient) CloseMenu();
        }

        private void CloseMenu()
        {
            _visible = false;
            _scoreboard.SetActive(false);
            Close();
        }

        public void AddColumn(string header, Func<Player, string> getValue)
        {
            _columns.Add(new Column(header, getValue));
        }

        public void ClearColumns()
        {
            _columns.Clear();
        }

        public void RefreshScoreboard()
        {
            // With no content or no columns, nothing is rebuilt and the old cells remain.
            if (_content == null || _columns.Count == 0)
                return;

            foreach (Transform child in _content)
                Destroy(child.gameObject);

            // With a fixed column count, every _columns.Count cells wrap to a new row, giving one
            // header row followed by one row per player.
            _grid.constraintCount = _columns.Count;

            // The width is n cells plus n−1 gaps; with the four default columns this is 4 × 220 +
            // 3 × 4 = 892.
            float width = (_columns.Count * CellWidth) + ((_columns.Count - 1) * CellSpacing);
            _content.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);

            foreach (var column in _columns)
                CreateCell(column.Header, true);

            foreach (var player in PlayerHandler.GetAllPlayers())
            {
                Color playerColour = GetPlayerColour(player.view.Owner);

                foreach (var column in _columns)
                {
                    string value;

                    // A getter that throws, such as one reading a player without a character,
                    // shows "-" instead of aborting the whole rebuild.
                    try
                    {
                        value = column.GetValue(player);
                    }
                    catch
                    {
                        value = "-";
                    }

                    CreateCell(value, false, playerColour);
                }
            }
        }

        private static Color GetPlayerColour(Photon.Realtime.Player player)
        {
            // The property is read as hex without a leading "#", so "FF8000" parses to orange. A
            // missing, non-string or unparsable value gives white.
            if (player.CustomProperties.TryGetValue("NameColour", out object value) &&
                value is string hex &&
                ColorUtility.TryParseHtmlString("#" + hex, out Color colour))
            {
                return colour;
            }

            return Color.white;
        }

        private void CreateScoreboard()
        {
            // The hierarchy is: Scoreboard canvas, then ScrollView (dark, 1000×600, centred), then
            // Viewport (masked, filling the scroll view), then Content (the grid of cells).
            _scoreboard = new GameObject(
                "Scoreboard",
                typeof(RectTransform),
                typeof(Canvas),
                typeof(CanvasScaler),
                typeof(GraphicRaycaster)
            );

            _scoreboard.transform.SetParent(transform, false);

            var canvas = _scoreboard.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // As an overlay canvas with sorting order 100, it draws above overlay canvases that
            // have a lower order.
            canvas.sortingOrder = 100;

            var scaler = _scoreboard.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // UI sizes are scaled from a 1920×1080 reference, so cell sizes are measured in that
            // reference space.
            scaler.referenceResolution = new Vector2(1920f, 1080f);

            var scrollView = new GameObject(
                "ScrollView",
                typeof(RectTransform),
                typeof(Image),
                typeof(ScrollRect)
            );

            scrollView.transform.SetParent(_scoreboard.transform, false);

            var scrollRect = scrollView.GetComponent<RectTransform>();
            scrollRect.anchorMin = new Vector2(0.5f, 0.5f);
            scrollRect.anchorMax = new Vector2(0.5f, 0.5f);
            scrollRect.pivot = new Vector2(0.5f, 0.5f);
            scrollRect.sizeDelta = new Vector2(1000f, 600f);

            var background = scrollView.GetComponent<Image>();
            background.color = new Color(0f, 0f, 0f, 0.75f);

            var viewport = new GameObject(
                "Viewport",
                typeof(RectTransform),
                typeof(RectMask2D)
            );

            viewport.transform.SetParent(scrollView.transform, false);

            var viewportRect = viewport.GetComponent<RectTransform>();
            viewportRect.anchorMin = Vector2.zero;
            viewportRect.anchorMax = Vector2.one;
            viewportRect.offsetMin = Vector2.zero;
            viewportRect.offsetMax = Vector2.zero;

            var content = new GameObject(
                "Content",
                typeof(RectTransform),
                typeof(GridLayoutGroup),
                typeof(ContentSizeFitter)
            );

            content.transform.SetParent(viewport.transform, false);

            _content = content.GetComponent<RectTransform>();
            // Content is pinned to its top-left corner, so the grid grows right and down from
            // there.
            _content.anchorMin = new Vector2(0f, 1f);
            _content.anchorMax = new Vector2(0f, 1f);
            _content.pivot = new Vector2(0f, 1f);
            _content.anchoredPosition = Vector2.zero;

            _grid = content.GetComponent<GridLayoutGroup>();
            _grid.cellSize = new Vector2(CellWidth, CellHeight);
            _grid.spacing = new Vector2(CellSpacing, CellSpacing);
            _grid.startCorner = GridLayoutGroup.Corner.UpperLeft;
            _grid.startAxis = GridLayoutGroup.Axis.Horizontal;
            _grid.childAlignment = TextAnchor.UpperLeft;
            _grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            _grid.constraintCount = 1;

            var fitter = content.GetComponent<ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            // Height follows the grid's preferred size as rows are added. Width is not fitted
            // here; RefreshScoreboard sets it.
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            var scrollRectComponent = scrollView.GetComponent<ScrollRect>();
            scrollRectComponent.viewport = viewportRect;
            scrollRectComponent.content = _content;
            scrollRectComponent.horizontal = true;
            scrollRectComponent.vertical = true;
            scrollRectComponent.movementType = ScrollRect.MovementType.Clamped;
            scrollRectComponent.scrollSensitivity = 30f;

            // The board starts hidden until ToggleMenu shows it.
            _scoreboard.SetActive(false);
        }

        private void CreateCell(string value, bool header, Color? colour = null)
        {
            var cell = new GameObject(
                header ? "Header" : "Cell",
                typeof(RectTransform),
                typeof(TextMeshProUGUI)
            );

            cell.transform.SetParent(_content, false);

            var text = cell.GetComponent<TextMeshProUGUI>();
            text.text = value;
            text.fontSize = 22;
            text.alignment = TextAlignmentOptions.Center;
            // Header cells pass no colour, so they fall back to white.
            text.color = colour ?? Color.white;

            if (header)
                text.fontStyle = FontStyles.Bold;
        }
    }
}
