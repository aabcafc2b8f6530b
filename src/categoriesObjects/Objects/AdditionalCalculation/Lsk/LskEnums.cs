namespace categories.Objects.AdditionalCalculation.Lsk
{
    /// <summary>Вид разрушающегося заполнения проема</summary>
    public enum LskKind
    {
        /// <summary>Одинарное остекление</summary>
        GlazingSingle,
        /// <summary>Двойное остекление</summary>
        GlazingDouble,
        /// <summary>Щит сдвижного ограждения</summary>
        ShiftWallPanel,
        /// <summary>Панель поворотная</summary>
        RotaryPanel,
        /// <summary>Панель покрытия сдвижная</summary>
        RoofShiftPanel,
    }

    /// <summary>Положение оси вращения панели</summary>
    public enum LskHinge
    {
        /// <summary>
        /// Members take implicit values 0, 1 and 2 in declaration order, so reordering changes any
        /// stored or compared number.
        /// </summary>
        Vertical,
        HorizontalBottom,
        HorizontalTop,
    }
}
