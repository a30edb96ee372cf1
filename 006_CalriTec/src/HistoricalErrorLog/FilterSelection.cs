using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;

namespace CalriTec.HistoricalErrorLog
{
	// <summary>initialize the window of  filter selection </summary>
	public partial class FilterSelection : Window
    {
        // <summary>private variable representing filter item</summary>
        private List<FilterItem> mFilterItems;

        // <summary>private variable representing error category</summary>
        private List<ErrorLogInformation.ErrorCategory> mErrorCategories;

        // <summary>public event representing the action when filter button is clicked</summary>
        public event Action<List<FilterItem>> FilterItems;

        // <summary>private variable representing tri-stage or two stage checkbox</summary>
        private bool mIsAllowTriState;

        // <summary>
        /// filter selection Constructor
        /// </summary>
        /// <param name="InitialFilterItem"></param>
        /// <param name="ErrorCategories"></param>
        public FilterSelection(List<FilterItem> InitialFilterItem, List<ErrorLogInformation.ErrorCategory> ErrorCategories)
        {
			// <summary>initialize the component</summary>
			InitializeComponent();
            // Categories are kept for the check handlers, which walk them to find a category row
            // or a member's category. A null list is still drawn as a lone "All Error Count" row,
            // but any later click on it throws there.
            mErrorCategories = ErrorCategories;

			// <summary>check if initial filter item is 0</summary>
			mFilterItems = InitialFilterItem != null ? InitialFilterItem : new List<FilterItem>();
			// FilterItemTemp is never reset between rows, so a row with no match in the initial
			// list keeps the checked state of the last row that matched. With no initial items it
			// is never read, because every row is forced to checked.
			FilterItem FilterItemTemp = new FilterItem();
			// An empty or null initial list means the window opens for the first time, and every
			// row starts checked.
			bool IsNotChecked = mFilterItems.Count() == 0 ? true : false ;

			// <summary>assign user control to class filter user list</summary>
			UserControl CustomFilterItem = new UserControl();
            CustomFilterItem.Style = (Style)FindResource("FilterItemGrid");

			// <summary>find the matching initial filter item</summary>
			foreach (var FilterItem in mFilterItems)
			{
				// The top row is stored with group "All Categories" and name "All Error Count", so
				// the same pair must be looked up here.
				if (FilterItem.Group == "All Categories" && FilterItem.Name == "All Error Count" )
				{
					FilterItemTemp = FilterItem;
					break;
				}
			}
			

			// Row order in the panel is top row, then each category followed by its members. The
			// indent is 0, 15 and 30 for the three levels. The handlers only match on label text,
			// so this order is for display alone.
			CustomFilterItem.DataContext = new CustomFilterItemList("All Categories", 
                                                                    "All Error Count",
                                                                    IsNotChecked == true ? true : FilterItemTemp.IsChecked,
                                                                    Brushes.Aqua,
                                                                    FontWeights.Bold, 0);

			// <summary>add component filter user list to stack panel</summary>
			FilterStackPanel.Children.Add(CustomFilterItem);

			// <summary>check if error categories not null </summary>
			if (ErrorCategories != null)
            {
				// <summary>loop into list of ErrorCategories</summary>
				foreach (var ErrorCategory in ErrorCategories)
                {
					CustomFilterItem = new UserControl();
					CustomFilterItem.Style = (Style)FindResource("FilterItemGrid");
					// The control Background fills the template's outer Border, while the
					// Transparent brush in the data context fills the inner Grid. Together they
					// give category rows an aqua band.
					CustomFilterItem.Background = Brushes.Aqua;

					// <summary>find the matching initial filter item</summary>
					foreach (var FilterItem in mFilterItems)
					{
						// Category rows share the group "All Categories" with the top row, so they
						// are told apart only by name.
						if (FilterItem.Group == "All Categories" && FilterItem.Name == ErrorCategory.Name )
						{
							FilterItemTemp = FilterItem;
							break;
						}
					}


					CustomFilterItem.DataContext = new CustomFilterItemList("All Categories",
																			ErrorCategory.Name,
																			IsNotChecked == true ? true : FilterItemTemp.IsChecked,
																			Brushes.Transparent,
																			FontWeights.Bold,
																			15);

					// <summary>add component filter user list to stack panel</summary>
					FilterStackPanel.Children.Add(CustomFilterItem);

					// Member rows use their category name as group. Button_Clicked returns the
					// same pair, so a returned list can be fed back in as the initial list next
					// time.
					foreach (var ErrorCatMemb in ErrorCategory.Members)
                    {
						CustomFilterItem = new UserControl();
						CustomFilterItem.Style = (Style)FindResource("FilterItemGrid");
						foreach (var FilterItem in mFilterItems)
						{
							// A member name is matched together with its group. The handlers match
							// labels by name alone, so a name used in two categories, or equal to
							// a category name, hits the first row in panel order.
							if (FilterItem.Group == ErrorCategory.Name && FilterItem.Name == ErrorCatMemb)
							{
								FilterItemTemp = FilterItem;
								break;
							}
						}

						// Setting the data context before the row is added means its IsChecked
						// binding applies with no event handler firing for this initial state.
						CustomFilterItem.DataContext = new CustomFilterItemList(ErrorCategory.Name, ErrorCatMemb,
                                                                                IsNotChecked == true ? true : FilterItemTemp.IsChecked,
                                                                                Brushes.Transparent, FontWeights.Regular, 30);

                        FilterStackPanel.Children.Add(CustomFilterItem);
					}

				}
			}
        }

        // <summary>
        // update filter check box
        // </summary>
        // <param name="LabelName"></param>
        // <param name="IsChecked"></param>
        private void UpdateFilterCheckBox(string LabelName, bool? IsChecked)
        {
            // Rows are found by label text, and only the first row with that text is set. Setting
            // IsChecked fires the row's own Checked, Unchecked or Indeterminate handler at once.
            foreach (var Stack in this.FilterStackPanel.Children)
            {
                // Label children are skipped, though none are added here. Every other child is
                // taken to be a UserControl whose template has been applied, or the lookup fails.
                if(Stack.GetType() == new Label().GetType())
                {
                    continue;
                }
                // <summary>find component of checkBox in Filter Stack component</summary>
                var FilterUserControl = (Stack as UserControl).Template.FindName("CustomTable_Grid", (Stack as UserControl)) as Grid;
                var FilterCheckBoxControl = FilterUserControl.FindName("SelectionCheckBox");
                var FilterLabelControl = FilterUserControl.FindName("SelectionLabel") as Label;
                var SelectionLabel = (string)FilterLabelControl.Content;

                // <summary>assigning bool state for component</summary>
                if (SelectionLabel == LabelName) 
                {
                    (FilterCheckBoxControl as CheckBox).IsChecked = IsChecked;
                    break;
                }
            }
        }

        // <summary>
        // Get Filter Check Box current Is Checked status
        // </summary>
        // <param name="LabelName"></param>
        // <returns></returns>
        private bool? GetFilterCheckBoxIsCheckedState(string LabelName)
        {
            // This method and IsFilterCheckBoxChecked give the same result: the first matching
            // row's state, or false when no row has that label.
            foreach (var Stack in this.FilterStackPanel.Children)
            {
                if (Stack.GetType() == new Label().GetType()){
                    continue;
                }
                var FilterUserControl = (Stack as UserControl).Template.FindName("CustomTable_Grid", (Stack as UserControl)) as Grid;
                var FilterCheckBoxControl = FilterUserControl.FindName("SelectionCheckBox");
                var FilterLabelControl = FilterUserControl.FindName("SelectionLabel") as Label;
                var SelectionLabel = (string)FilterLabelControl.Content;
                if (SelectionLabel == LabelName)
                {
                    return (FilterCheckBoxControl as CheckBox).IsChecked;
                }
            }
            return false;
        }

        // <summary>
        // Check if filter check box is checked
        // </summary>
        // <param name="LabelName"></param>
        // <returns></returns>
        private bool? IsFilterCheckBoxChecked(string LabelName)
        {
            foreach (var Stack in this.FilterStackPanel.Children)
            {
                if (Stack.GetType() == new Label().GetType())
                {
                    continue;
                }
                var FilterUserControl = (Stack as UserControl).Template.FindName("CustomTable_Grid", (Stack as UserControl)) as Grid;
                var FilterCheckBoxControl = FilterUserControl.FindName("SelectionCheckBox");
                var FilterLabelControl = FilterUserControl.FindName("SelectionLabel") as Label;
                var SelectionLabel = (string)FilterLabelControl.Content;
                if (SelectionLabel == LabelName)
                {
                    return (FilterCheckBoxControl as CheckBox).IsChecked;
                }
            }
            return false;
        }

        // <summary>
        // check if all error category is unchecked
        // </summary>
        // <returns></returns>
        private bool IsAllErrorCategoriesUnchecked()
        {
            // This counts as "unchecked" only when no category is fully or partly checked. An
            // empty category list gives true.
            foreach (var ErrorCategory in mErrorCategories)
            {
                if (IsFilterCheckBoxChecked(ErrorCategory.Name) != false){
                    return false;
                }
            }
            return true;
        }

        // <summary>
        // check if all error category is checked
        // </summary>
        // <returns></returns>
        private bool IsAllErrorCategoriesChecked()
        {
            // An empty category list gives true, so checking any row then marks the top row as
            // checked.
            foreach (var ErrorCategory in mErrorCategories)
            {
                if (IsFilterCheckBoxChecked(ErrorCategory.Name) != true)
                {
                    return false;
                }
            }
            return true;
        }

        // <summary>
        // check all error category of members is unchecked
        // </summary>
        // <param name="ErrorCategoryName"></param>
        // <returns></returns>
        private bool IsAllErrorCategoryMembersUnchecked(string ErrorCategoryName)
        {
            // Members are matched by label text through the first row with that name. A category
            // name that is not found gives true.
            foreach (var ErrorCategory in mErrorCategories)
            {
                if(ErrorCategory.Name == ErrorCategoryName){
                    foreach (var Member in ErrorCategory.Members)
                    {
                        if (IsFilterCheckBoxChecked(Member) == true)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        // <summary>
        // check all error category of members is checked
        // </summary>
        // <param name="ErrorCategoryName"></param>
        // <returns></returns>
        private bool IsAllErrorCategoryMembersChecked(string ErrorCategoryName)
        {
            // A category with no members, or a name that is not found, gives true.
            foreach (var ErrorCategory in mErrorCategories)
            {
                if (ErrorCategory.Name == ErrorCategoryName)
                {
                    foreach (var Member in ErrorCategory.Members)
                    {
                        if (IsFilterCheckBoxChecked(Member) != true)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        // <summary>
        // Event if button in filter selection window clicked
        // </summary>
        // <param name="sender"></param>
        // <param name="e"></param>
        private void Button_Clicked(object sender, RoutedEventArgs e)
        {
            // Results are read from each row's data context, which the TwoWay binding keeps in
            // step with its checkbox. Each IsChecked may be true, false or null.
            List<FilterItem> FilterItemResult = new List<FilterItem>();
            foreach (var Stack in this.FilterStackPanel.Children)
            {
                if (Stack.GetType() == new Label().GetType()){
                    continue;
                }
                var User = (Stack as UserControl).DataContext;
                FilterItem FilterItemTemp = new FilterItem();
                FilterItemTemp.Group = (User as CustomFilterItemList).Group;
                FilterItemTemp.Name = (User as CustomFilterItemList).Name;
                FilterItemTemp.IsChecked = (User as CustomFilterItemList).IsChecked;
                FilterItemResult.Add(FilterItemTemp);
            }

            // This throws if no handler has subscribed to FilterItems. The window closes only
            // after the handler has returned.
            FilterItems(FilterItemResult);
            Close();
        }

        // <summary>
        // when checkbox checked
        // </summary>
        // <param name="sender"></param>
        // <param name="e"></param>
        private void CheckBox_Is_Checked(object sender, RoutedEventArgs e)
        {
            // Only the row whose checkbox raised the event is acted on. Its label decides the
            // case: top row, category, or member.
            foreach (var Stack in this.FilterStackPanel.Children){
                if (Stack.GetType() == new Label().GetType())
                {
                    continue;
                }
                var FilterUserControl = (Stack as UserControl).Template.FindName("CustomTable_Grid", (Stack as UserControl)) as Grid;
                var FilterCheckBoxControl = FilterUserControl.FindName("SelectionCheckBox");
                var FilterLabelControl = FilterUserControl.FindName("SelectionLabel");
                if ((FilterCheckBoxControl as CheckBox).Equals((sender as CheckBox)))
                {
                    // Checking the top row checks every row. Rows that change fire this handler
                    // again, which through the category branch may set the top row to null, and
                    // then to true once all categories are checked.
                    if ((string)((Label)FilterLabelControl).Content == "All Error Count")
                    {
                        foreach (var StackLoop in this.FilterStackPanel.Children){
                            if (StackLoop.GetType() == new Label().GetType())
                            {
                                continue;
                            }
                            (((StackLoop as UserControl).Template.FindName("CustomTable_Grid", (StackLoop as UserControl)) as Grid).FindName("SelectionCheckBox")
                             as CheckBox).IsChecked = true;
                        }
                        break;
                    }
                    else if (mErrorCategories.Any(x => x.Name == (string)((Label)FilterLabelControl).Content))
                    {
                        var objectClass = mErrorCategories.Find(x => x.Name == (string)((Label)FilterLabelControl).Content);

                        foreach (var StackLoop in this.FilterStackPanel.Children)
                        {
                            if (StackLoop.GetType() == new Label().GetType())
                            {
                                continue;
                            }
                            var FilterLoopUserControl = (StackLoop as UserControl).Template.FindName("CustomTable_Grid", (StackLoop as UserControl)) as Grid;
                            var FilterLoopCheckBoxControl = FilterLoopUserControl.FindName("SelectionCheckBox");
                            var FilterLoopLabelControl = FilterLoopUserControl.FindName("SelectionLabel");
                            // The category's own row is not among its members, so only member rows
                            // are set here. Each newly checked member fires this handler again
                            // through the member branch.
                            if ((objectClass as ErrorLogInformation.ErrorCategory).Members.Contains((string)((Label)FilterLoopLabelControl).Content))
                            {
                                (FilterLoopCheckBoxControl as CheckBox).IsChecked = true;
                            }
                        }

                        // The top row's tri-state flag is set from its state before the change.
                        // Going from checked or unchecked to null lets the Indeterminate handler
                        // keep null. Going from null to null raises no event.
                        if (IsAllErrorCategoriesChecked())
                        {
                            UpdateFilterCheckBox("All Error Count", true);
                        }
                        else
                        {
                            // mIsAllowTriState is set true just before a row is moved to null, so
                            // CheckBox_Is_Indeterminate does not undo that move. The Indeterminate
                            // handler clears the flag again.
                            mIsAllowTriState = (GetFilterCheckBoxIsCheckedState("All Error Count") != null) ? true : false;
                            UpdateFilterCheckBox("All Error Count", null);
                        }
                        break;
                    }
                    else
                    {
                        // A member with no category found leaves OriginErrCat empty, with a null
                        // name. The lookups then see no rows and report true.
                        ErrorLogInformation.ErrorCategory OriginErrCat = new ErrorLogInformation.ErrorCategory();
                        foreach (var ErrCat in mErrorCategories)
                        {
                            if (ErrCat.Members.Any(x => x == (string)((Label)FilterLabelControl).Content))
                            {
                                OriginErrCat = ErrCat;
                                break;
                            }
                        }

                        // Once all members are checked, the category row is checked. That fires
                        // the category branch, which checks the members again and updates the top
                        // row.
                        if (IsAllErrorCategoryMembersChecked(OriginErrCat.Name))
                        {
                            UpdateFilterCheckBox(OriginErrCat.Name, true);
                            break;
                        }
                        else
                        {
                            // With some members still unchecked, both the category row and the top
                            // row become partly checked. Each is allowed one move to null by
                            // setting the flag just before it.
                            mIsAllowTriState = (GetFilterCheckBoxIsCheckedState(OriginErrCat.Name) != null) ? true : false;
                            UpdateFilterCheckBox(OriginErrCat.Name, null);

                            mIsAllowTriState = (GetFilterCheckBoxIsCheckedState("All Error Count") != null) ? true : false;
                            UpdateFilterCheckBox("All Error Count", null);
                            break;
                        }
                    }
                }
            }
        }

        // <summary>
        // when checkbox unchecked
        // </summary>
        // <param name="sender"></param>
        // <param name="e"></param>
        private void CheckBox_Is_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (var Stack in this.FilterStackPanel.Children)
            {
                if (Stack.GetType() == new Label().GetType()){
                    continue;
                }
                var FilterUserControl = (Stack as UserControl).Template.FindName("CustomTable_Grid", (Stack as UserControl)) as Grid;
                var FilterCheckBoxControl = FilterUserControl.FindName("SelectionCheckBox");
                var FilterLabelControl = FilterUserControl.FindName("SelectionLabel");
                if ((FilterCheckBoxControl as CheckBox).Equals((sender as CheckBox)))
                {
                    // Unchecking the top row unchecks every row. Each row that changes fires this
                    // handler again for its own branch.
                    if ((string)((Label)FilterLabelControl).Content == "All Error Count")
                    {
                        foreach (var StackLoop in this.FilterStackPanel.Children)
                        {
                            if (StackLoop.GetType() == new Label().GetType())
                            {
                                continue;
                            }
                            (((StackLoop as UserControl).Template.FindName("CustomTable_Grid", (StackLoop as UserControl)) as Grid).FindName("SelectionCheckBox")
                             as CheckBox).IsChecked = false;
                        }
                        break;
                    }
                    else if (mErrorCategories.Any(x => x.Name == (string)((Label)FilterLabelControl).Content))
                    {
                        var objectClass = mErrorCategories.Find(x => x.Name == (string)((Label)FilterLabelControl).Content);
                        foreach (var StackLoop in this.FilterStackPanel.Children)
                        {
                            if (StackLoop.GetType() == new Label().GetType())
                            {
                                continue;
                            }
                            var FilterLoopUserControl = (StackLoop as UserControl).Template.FindName("CustomTable_Grid", (StackLoop as UserControl)) as Grid;
                            var FilterLoopCheckBoxControl = FilterLoopUserControl.FindName("SelectionCheckBox");
                            var FilterLoopLabelControl = FilterLoopUserControl.FindName("SelectionLabel");
                            // The top row is updated in the same pass as the members. If it is
                            // visited before them, it still sees this category as checked and may
                            // go to null rather than to false.
                            if ((string)(FilterLoopLabelControl as Label).Content == "All Error Count")
                            {
                                if (IsAllErrorCategoriesUnchecked())
                                {
                                    (FilterLoopCheckBoxControl as CheckBox).IsChecked = false;
                                }
                                else
                                {
                                    // Only a fully checked top row is moved to null. A partly
                                    // checked one stays null.
                                    if ((FilterLoopCheckBoxControl as CheckBox).IsChecked == true)
                                    {
                                        mIsAllowTriState = ((FilterLoopCheckBoxControl as CheckBox).IsChecked != null) ? true : false;
                                        (FilterLoopCheckBoxControl as CheckBox).IsChecked = null;
                                    }
                                }
                            }
                            if ((objectClass as ErrorLogInformation.ErrorCategory).Members.Contains((string)((Label)FilterLoopLabelControl).Content))
                            {
                                (FilterLoopCheckBoxControl as CheckBox).IsChecked = false;
                            }
                        }
                        break;
                    }
                    else
                    {
                        foreach (var ErrCat in mErrorCategories)
                        {
                            foreach (var StackLoop in this.FilterStackPanel.Children)
                            {
                                if (StackLoop.GetType() == new Label().GetType())
                                {
                                    continue;
                                }
                                var FilterLoopUserControl = (StackLoop as UserControl).Template.FindName("CustomTable_Grid", (StackLoop as UserControl)) as Grid;
                                var FilterLoopCheckBoxControl = FilterLoopUserControl.FindName("SelectionCheckBox");
                                var FilterLoopLabelControl = FilterLoopUserControl.FindName("SelectionLabel");
                                // Every pass over the categories moves a checked top row to null,
                                // since one member is now unchecked.
                                if ((string)(FilterLoopLabelControl as Label).Content == "All Error Count")
                                {
                                    if ((FilterLoopCheckBoxControl as CheckBox).IsChecked == true)
                                    {
                                        mIsAllowTriState = ((FilterLoopCheckBoxControl as CheckBox).IsChecked != null) ? true : false;
                                        (FilterLoopCheckBoxControl as CheckBox).IsChecked = null;
                                    }
                                }
                                // Only the category that holds the unchecked member is updated. It
                                // goes to false once none of its members is checked, and otherwise
                                // to null if it was checked.
                                if ((string)(FilterLoopLabelControl as Label).Content == ErrCat.Name &&
                                    ErrCat.Members.Contains((string)((Label)FilterLabelControl).Content))
                                {
                                    if (IsAllErrorCategoryMembersUnchecked(ErrCat.Name))
                                    {
                                        (FilterLoopCheckBoxControl as CheckBox).IsChecked = false;
                                    }
                                    else
                                    {
                                        if ((FilterLoopCheckBoxControl as CheckBox).IsChecked == true)
                                        {
                                            mIsAllowTriState = ((FilterLoopCheckBoxControl as CheckBox).IsChecked != null) ? true : false;
                                            (FilterLoopCheckBoxControl as CheckBox).IsChecked = null;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    }
                }
            }
        }

        // <summary>
        // when checkbox becomes indeterminate
        // </summary>
        // <param name="sender"></param>
        // <param name="e"></param>
        private void CheckBox_Is_Indeterminate(object sender, RoutedEventArgs e)
        {
            // Clicking a checkbox can cycle it to null. Unless a handler has just set the flag,
            // such a move is undone and the box is set to false, which fires the Unchecked
            // handler.
            foreach (var Stack in this.FilterStackPanel.Children)
            {
                if (Stack.GetType() == new Label().GetType()){
                    continue;
                }
                var FilterUserControl = (Stack as UserControl).Template.FindName("CustomTable_Grid", (Stack as UserControl)) as Grid;
                var FilterCheckBoxControl = FilterUserControl.FindName("SelectionCheckBox");
                var FilterLabelControl = FilterUserControl.FindName("SelectionLabel");
                if ((FilterCheckBoxControl as CheckBox).Equals((sender as CheckBox)) && mIsAllowTriState == false)
                {
                    (sender as CheckBox).IsChecked = false;
                    break;
                }
            }
            // The flag is cleared after each Indeterminate event, so each permission covers a
            // single move to null.
            mIsAllowTriState = false;
        }

        // <summary>
        /// Contains properties for filter item in filter selection window
        /// </summary>
        private class CustomFilterItemList
        {
            // <summary>
            // get and set name
            // </summary>
            public string Name { get; set; }

            // <summary>
            // get and set group
            // </summary>
            public string Group { get; set; }

            // <summary>
            // get and set check box
            // </summary>
            public bool? IsChecked { get; set; }

            // <summary>
            // get and set background color
            // </summary>
            public Brush Background { get; set; }

            // <summary>
            // get and set font weight
            // </summary>
            public FontWeight Fontweight { get; set; }

            // <summary>
            // get and set tab length
            // </summary>
            public int TabLength { get; set; }

            // <summary>
            /// Filter item user list Constructor
            /// </summary>
            /// <param name="Group"></param>
            /// <param name="Name"></param>
            /// <param name="IsChecked"></param>
            /// <param name="Background"></param>
            /// <param name="Fontweight"></param>
            /// <param name="TabLength"></param>
            public CustomFilterItemList(string Group, string Name, bool? IsChecked, Brush Background, FontWeight Fontweight, int TabLength)
            {
                // The template binds its label to Name, its indent to TabLength, its inner grid
                // background to Background and its font to Fontweight. No change notice is raised,
                // so later edits to these properties do not reach the view. Only IsChecked is
                // written back from the checkbox.
                this.Group = Group;
                this.Name = Name;
                this.IsChecked = IsChecked;
                this.TabLength = TabLength;
                this.Background = Background;
                this.Fontweight = Fontweight;
            }
        }
    }
}
