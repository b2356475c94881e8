namespace DRALAZA.Models.DatabaseModels
{
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Xml.Linq;
    using Common.WPF;
    using ModulesLibrary;
    using ModulesLibrary.Names;
    using ModulesLibrary.Utils;
    using DRALAZA.Misc;
    using DRALAZA.Models.ProjectModels;
    using DRALAZA.ViewModels;
    using DRALAZA.Views;

    /// <summary>
    /// Класс элемента который вставляется на схему и может иметь параметры
    /// </summary>
    public class FittingItem : BaseEquipmentItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FittingItem" /> class.
        /// </summary>
        /// <param name="element">
        /// Переменная для хранения элемента
        /// </param>
        public FittingItem(XElement element)
            : base(element)
        {
            if (this.Type == ItemTypes.Box)
            {
                // A box keeps its own position text; the settings lookup below fills it only when
                // the element has none.
                this.PositText = element.Attribute("positText")?.Value;
            }

            this.FittingsComboBox = new ObservableCollectionAdv<string>();
            // The match ignores the difference between '_' and '-'. SingleOrDefault throws if more
            // than one entry matches.
            this.PositText = this.PositText ?? BaseEquipmentItem.UgoSettingsList.SingleOrDefault(o => o.UgoName.Replace("_", "-") == this.UgoName.Replace("_", "-"))?.PositText;
        }

        /// <summary>
        /// Gets or sets значение из списка выбора аппаратуры
        /// </summary>
        public ObservableCollectionAdv<string> FittingsComboBox { get; set; }

        /// <summary>
        /// Gets or sets значение текста арматуры
        /// </summary>
        public string FittingsLowerText { get; set; }

        /// <summary>
        /// Gets or sets значение верхнего примечания
        /// </summary>
        public string UpperNote { get; set; }

        /// <summary>
        /// Gets or sets значение нижнего примечания
        /// </summary>
        public string LowerNote { get; set; }

        /// <summary>
        /// Заполняем свойства элемента на основе элемента базы данных
        /// </summary>
        /// <param name="item">
        /// Переменная для хранения элемента базы данных
        /// </param>
        public override void GetPropertiesFromSerializableItem(SerializableItem item)
        {
            base.GetPropertiesFromSerializableItem(item);

            this.FittingsComboBox = item.FittingsComboBox;
            this.FittingsLowerText = item.FittingsLowerText;
            this.UpperNote = item.UpperNote;
            this.LowerNote = item.LowerNote;
            this.InsertTime = item.InsertTime;
        }

        /// <summary>
        /// Метод валидации выбранных данных на корректность
        /// </summary>
        /// <param name="condition">
        /// Входная переменная, для хранения условия
        /// </param>
        /// <returns>
        /// Результат, возвращаем true, если ошибок не обнаружено и false в противном случае
        /// </returns>
        public override bool Validate(ViewConditionModel condition)
        {
            // The base check runs first, and its error markers remain when it fails.
            if (!base.Validate(condition))
            {
                return false;
            }

            condition.FittingsLowerToolTip = null;
            condition.FittingsComboBoxToolTip = null;
            condition.FittingsLowerTextErrorVisibility = Visibility.Hidden;
            condition.FittingsComboBoxErrorVisibility = Visibility.Hidden;
            // This is reached only after a successful base check, so re-enabling the button cannot
            // hide a base error.
            condition.InsertButtonEnabled = true;

            return true;
        }

        /// <inheritdoc/>
        public override void WriteInsertFile(ViewConditionModel condition)
        {
            // The box's name is given on the drawing side, so line 3 is "0".
            this.WriteFittingsInsertFile(condition, "0", condition.FittingsLowerText);
        }

        /// <summary>
        /// The fittings layout of the insert file: line 3 is the item's name, line 6 joins the
        /// article, the library path (backslashes doubled), the lower text and the position text
        /// with "###". CreateNew throws if the temporary file already exists, so the file left by
        /// a previous insertion must be gone first.
        /// </summary>
        protected void WriteFittingsInsertFile(ViewConditionModel condition, string name, string lowerText)
        {
            var argBias = GlobalNames.FittingsLibFilePath.Replace("\\", "\\\\");
            using (var file = new StreamWriter(new FileStream(MainWindowViewModel.UgoTempFilePath, FileMode.CreateNew, FileAccess.Write), Encoding.Default))
            {
                file.WriteLine(this.IdCat);
                file.WriteLine(this.UgoName);
                file.WriteLine(name);
                file.WriteLine(condition.UpperNote + "###" + condition.LowerNote);
                file.WriteLine(this.Type.ToLower());
                file.WriteLine(this.Article + "###" + argBias + "###" + lowerText + "###" + this.PositText);
                file.WriteLine("0");
            }
        }

        /// <inheritdoc/>
        public override void SetCondition(ViewConditionModel condition)
        {
            condition.Description = this.GetDescription();
            condition.PositionText = this.PositText;
            condition.RemoveDesignations = this.RemoveDesignations;
            condition.ConsiderFloorsAndSections = this.ConsiderFloorsAndSections;
            // Without a saved lower text, "0" is set at the end of the method.
            condition.FittingsLowerText = this.FittingsLowerText;
            condition.UpperNote = this.UpperNote;
            condition.LowerNote = this.LowerNote;
            condition.AddToFavoriteEnabled = !this.IsFavorite;
            condition.RemoveFromFavoriteEnabled = this.IsFavorite;
            // The combo box and group lists are emptied on every selection, and null lists are
            // skipped.
            condition.FittingsComboBox?.Clear();
            condition.GroupNumbers?.Clear();

            condition.FittingsLowerText = this.FittingsLowerText ?? "0";
        }

        /// <inheritdoc/>
        public override void SetVisibility(ViewConditionModel condition)
        {
            // Only sets the fittings panel visible. All other visibility is left unchanged.
            condition.FittingsVisibility = Visibility.Visible;
        }

        /// <inheritdoc/>
        public override void GetPropertiesFromCondition(ViewConditionModel condition)
        {
            this.ConsiderFloorsAndSections = condition.ConsiderFloorsAndSections;
            this.RemoveDesignations = condition.RemoveDesignations;
            this.PositText = condition.PositionText;
            this.UpperNote = condition.UpperNote;
            this.LowerNote = condition.LowerNote;
            this.FittingsComboBox = condition.FittingsComboBox;
            this.FittingsLowerText = condition.FittingsLowerText;
        }

        /// <inheritdoc/>
        public override SerializableItem GetSerializableItem()
        {
            // The position text and flags are not saved.
            return new SerializableItem()
            {
                InsertTime = this.InsertTime,
                Article = this.Article,
                HeightValue = this.HeightValue,
                FittingsComboBox = this.FittingsComboBox,
                FittingsLowerText = this.FittingsLowerText,
                UpperNote = this.UpperNote,
                LowerNote = this.LowerNote
            };
        }
    }
}
