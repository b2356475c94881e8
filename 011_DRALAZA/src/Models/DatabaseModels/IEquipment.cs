namespace DRALAZA.Models.DatabaseModels {
    /// <summary>
    /// Contract for a device model that is checked, placed and shown according to a
    /// ViewConditionModel, and round-tripped through SerializableItem.
    /// </summary>
    public interface IEquipment {
        bool Validate(ViewConditionModel condition);
        void Insert(ViewConditionModel condition);
        void SetCondition(ViewConditionModel condition);
        void SetVisibility(ViewConditionModel condition);
        void GetPropertiesFromCondition(ViewConditionModel condition);

        /// <summary>
        /// Полное перенесение параметров в сериализуемый класс
        /// </summary>
        /// <returns></returns>
        SerializableItem GetSerializableItem();

        /// <summary>
        /// Полное перенесение параметров из сериализуемого класса
        /// </summary>
        void GetPropertiesFromSerializableItem(SerializableItem item);
    }
}
