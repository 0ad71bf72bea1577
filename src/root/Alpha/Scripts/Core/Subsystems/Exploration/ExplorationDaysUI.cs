namespace Age.Exploration {
    // The days of an exploration: the current count and the total.
    public class ExplorationDaysUI : GameUIElement {
        public TextUI currentDaysUI;
        public TextUI totalDaysUI;

        public int CurrentDays { get; private set; }
        public int TotalDays { get; private set; }

        public void SetCurrentDays(int days) {
            CurrentDays = days;
            currentDaysUI.Text = days.ToString();
        }

        public void SetTotalDays(int days) {
            TotalDays = days;
            totalDaysUI.Text = days.ToString();
        }
    }
}
