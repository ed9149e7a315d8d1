namespace medicine.MVVM.ViewModel
{
    /// <summary>
    /// Display settings shared by the sale views.
    /// </summary>
    public static class ActiveForm
    {
        public static double FONTSIZE = 14;
    }
}
