/*
 * Shows one season of the calendar as a month grid across four pages. Page 0 is the season
 * containing FocusOnDate, or today when FocusOnDate is -1, and each later page moves one season
 * ahead. PopulateCalendar rebuilds the grid, marks days that have loan due dates, quest due dates
 * or special occasions, and selects one day. Toggling a day on lists its events under
 * Descriptions. Special-occasion conditions are checked by setting Game.GameData.CurrentDay to the
 * day in question and then restoring todayDate.
 */
using UnityEngine;

using SimpleJSON;

public class Calendar : GUIManagerComponent {

	public int FocusOnDate = -1;
	int currentPage_;

	#region Unity Functions

	void Start() {
		PopulateCalendar();

		uiManager_["Previous"].OnClick(delegate {
			// Adding 3 mod 4 steps back one page and would wrap page 0 to page 3, but Previous is
			// hidden on page 0.
			currentPage_ = (currentPage_ + 3) % 4;
			PopulateCalendar();
		});

		uiManager_["Next"].OnClick(delegate {
			currentPage_ = (currentPage_ + 1) % 4;
			PopulateCalendar();
		});
	}

	void PopulateCalendar() {

        int todayDate = Game.GameData.CurrentDay;
		int date = todayDate;

		if (FocusOnDate != -1) {
			date = FocusOnDate;
		}

		for (int i=1;i<=currentPage_;++i) {
			// Moves date past the rest of its season, once for each page, to land in the season
			// the page shows.
			date += Game.NumberOfDaysInSeasons[Game.GetSeason(date)] - Game.GetDayOfTheSeason(date) + 1;
		}

		uiManager_["MonthView"].Clear();
		uiManager_["CurrentSeason"].SetText(Game.GetSeasonName(date));

		int seasonOfTheDay = Game.GetSeason(date);
		// Integer division rounds down to the first day of the year; for example, with DaysInYear
		// 120, date 250 becomes 240. The loop then adds the lengths of the earlier seasons.
		int firstDateOfTheSeason = (date / Game.DaysInYear) * Game.DaysInYear;

		for(int i=0; i<seasonOfTheDay; ++i) {
			firstDateOfTheSeason += Game.NumberOfDaysInSeasons[i];
		}

		int weekDay = Game.GetDayOfTheWeek(firstDateOfTheSeason);

		// Blank cells pad the grid so that day 1 lands in its weekday column.
		for (int i = 0; i < weekDay; i++) {
			uiManager_.CreateFromTemplate(uiManager_["MonthView"], "BlankDate");
		}

		int daysInSeason = Game.GetNumberOfDaysInSeason(seasonOfTheDay);

		UIToggle firstDate = null;
		UIToggle specifiedDate = null;

		for (int i = 0; i < daysInSeason; i++) {
			GameObject go = uiManager_.CreateFromTemplate(uiManager_["MonthView"], "Date");

			int newDate = firstDateOfTheSeason + i;

			// newDate is declared inside the loop, so each handler keeps its own day.
			go.OnToggle(delegate {
				if (go.GetComponent<UIToggle>().value) {
					uiManager_["Descriptions"].Clear();

					foreach (var loan in Game.GameData.Loans) {
						if (loan.Start + Game.LoanDuration == newDate) {
							GameObject descItem = uiManager_.CreateFromTemplate(uiManager_["Descriptions"], "Item");

							descItem.SetText("Loan Due Date");
							descItem.FindChild("Description").SetText("Payment of " + loan.Repay + " coins to the Guild!");

						}
					}

					foreach (var quest in Game.GameData.CurrentQuests) {
						// A quest's due date is today plus its Duration; quests with a Duration of
						// 0 or less have none.
						if (quest.Duration > 0 && newDate == Game.GameData.CurrentDay + quest.Duration) {

							// The copy gives each Journal click handler its own quest rather than
							// the shared foreach variable.
							Quest currentQuest = quest;

							GameObject descItem = uiManager_.CreateFromTemplate(uiManager_["Descriptions"], "Item");

							descItem.SetScriptText(currentQuest.Data["TitleText"]);
							descItem.FindChild("Description").SetText("Due Date");
                            descItem.FindChild("Journal").SetActive(true);
                            descItem.FindChild("Journal").OnClick(delegate {
                                var journal = ScreenManager.Current.PushScreen("gui/journal").GetComponent<JournalGUI>();
                                journal.SelectedID = currentQuest.ID;
                            });

                            
						}
					}

					// Conditions read CurrentDay, so it is set to the clicked day while occasions
					// are checked and restored right after.
					Game.GameData.CurrentDay = newDate;
                    
                    foreach (string specialEvent in Game.GameData.KnownSpecialOccasions) {
                        JSONNode currentEvent = Game.SpecialOccasions[specialEvent];
                        if (ScriptSystem.ParseCondition(Game.SpecialOccasions[specialEvent]["Condition"])) {
                            GameObject descItem = uiManager_.CreateFromTemplate(uiManager_["Descriptions"], "Item");
                            descItem.SetScriptText(currentEvent["Title"]);
                            descItem.FindChild("Description").SetScriptText(currentEvent["CalendarNote"]);
                        }
                    }

					Game.GameData.CurrentDay = todayDate;

					uiManager_["Scroll View"].UpdateUILayout();
				}
			});

			if (i == 0)
				firstDate = go.GetComponent<UIToggle>();

			go.SetText((i + 1).ToString());

			if (newDate == FocusOnDate)
				specifiedDate = go.GetComponent<UIToggle>();

			// Today is shown in red and replaces day 1 as the default selection.
			if (newDate == Game.GameData.CurrentDay) {
				firstDate = go.GetComponent<UIToggle>();

				go.SetNGUITextColor(Color.red);
			}

			bool hasEvent = false;
			bool hasImportantEvent = false;

			foreach (var loan in Game.GameData.Loans) {
				if (loan.Start + Game.LoanDuration == newDate) {
					hasImportantEvent = true;
				}
			}

			foreach (var quest in Game.GameData.CurrentQuests) {
				if (quest.Duration > 0 && newDate == Game.GameData.CurrentDay + quest.Duration) {
					hasImportantEvent = true;
				}
			}

			Game.GameData.CurrentDay = newDate;
			
			foreach (string specialEvent in Game.GameData.KnownSpecialOccasions) {
                if (ScriptSystem.ParseCondition(Game.SpecialOccasions[specialEvent]["Condition"])) {
					hasEvent = true;
				}
			}

            Game.GameData.CurrentDay = todayDate;

			// The important marker takes precedence over the ordinary event marker.
			go.FindChild("HasEvent").SetActive(!hasImportantEvent && hasEvent);
			go.FindChild("HasImportantEvent").SetActive(hasImportantEvent);
		}

		// The selection goes to the FocusOnDate day first, then today, then the first day of the
		// season.
		if (specifiedDate != null) {
			specifiedDate.value = true;
		}
		else if (firstDate != null) {
			firstDate.value = true;
		}

		uiManager_["MonthView"].RepositionNGUITable();

		// Hides the arrows at the first and last of the four pages.
		uiManager_["Previous"].SetActive(currentPage_ != 0);
		uiManager_["Next"].SetActive(currentPage_ != 3);
	}

	#endregion
}
