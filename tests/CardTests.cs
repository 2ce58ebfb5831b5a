/*
 * Drives the main window's card panel end to end: each test opens a window on its own UI thread
 * inside Isolated, inserts and removes virtual cards by starting and disposing VirtualCard
 * processes, and waits on tab names and label texts read through the UI thread. A card's State
 * file outlives its process, so passing it to a new VirtualCard puts the same card back with its
 * tries and PIN as they were left. Clicks are posted without waiting, and any step that may open a
 * message box is posted too, so CloseMessageBox can read and close that box from the test thread.
 * Every session that reads a card to the success tab first calls UseTestSettings.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CardReader.Controls;
using Xunit;
using static CardReader.Tests.Harness;

namespace CardReader.Tests
{
    /// <summary>
    /// The card panel of the main window with pcscd, vpcd and the virtual card.
    /// </summary>
    public class CardTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test and brings
        /// pcscd back if an earlier test stopped it; StartPcscd also waits half a second either
        /// way.
        /// </summary>
        public CardTests()
        {
            StartPcscd();
        }

        static string Tab(mainForm form)
        {
            // Controls may only be read on the thread that owns the window, so the tab name is
            // fetched through Invoke; Find throws unless exactly one control has that name.
            return OnUi(form, () => Find<TabControl>(form, "tabsControl").SelectedTab.Name);
        }

        static void WaitTab(mainForm form, string tab)
        {
            // Polls every 100 ms for up to 30 seconds, then fails with a TimeoutException that
            // names the open forms.
            WaitUntil(() => Tab(form) == tab);
        }

        static void EnterPin(mainForm form, string pin)
        {
            // Waiting for the PIN page first keeps the PIN from being typed into a page that is
            // not shown yet; the click is only posted, so EnterPin returns before the PIN is
            // checked.
            WaitTab(form, "tabPin");
            OnUi(form, () => Find<TextBox>(form, "txPin").Text = pin);
            Click(form, "btnOk");
        }

        static void TryUnlock(mainForm form, string puk, string newPin)
        {
            // Both fields are filled in one UI call before the click is posted, so the click never
            // sees only one of them set.
            OnUi(form, () =>
            {
                Find<TextBox>(form, "txPuk").Text = puk;
                Find<TextBox>(form, "txNewPin").Text = newPin;
            });
            Click(form, "btnTryUnlock");
        }

        [Fact]
        public void NoReaderThenReaderAppears()
        {
            // With pcscd stopped the window opens with no reader at all; the finally block
            // restarts it even if the session fails, so the tests after this one still have it.
            StopPcscd();
            try
            {
                Isolated(() =>
                {
                    var form = StartMainForm();
                    Assert.Equal("Считыватель карт не подключен", Text(form, "labelStatus"));
                    // Asked to unlock with no reader, the unlock page only prompts for a locked
                    // card.
                    OnUi(form, () => form.readingControl.UnlockCard());
                    Assert.Equal("Вставьте заблокированную карту", Text(form, "labelUnlock"));
                    // The same window must pick up the reader once pcscd runs again, without being
                    // reopened.
                    StartPcscd();
                    WaitUntil(() => Text(form, "labelStatus") == "Вставьте карту в считыватель карт");
                    Close(form);
                });
            }
            finally
            {
                StartPcscd();
            }
        }

        [Fact]
        public void CardInsertedAtStartOffersReadAndCancel()
        {
            // The card is in the reader before either window opens, so each window starts on
            // tabInserted instead of reading on its own.
            using (new VirtualCard("ectr.json"))
            {
                Isolated(() =>
                {
                    var form = StartMainForm();
                    WaitTab(form, "tabInserted");
                    Assert.Equal("В считыватель вставлена карта", Text(form, "label5"));
                    Click(form, "btnCancelRead");
                    WaitTab(form, "tabMain");
                    Close(form);
                });
                // Each Isolated call is a fresh domain with fresh settings, so only this reading
                // session sets the test settings, and its window again finds the card already
                // present.
                Isolated(() =>
                {
                    UseTestSettings();
                    var form = StartMainForm();
                    WaitTab(form, "tabInserted");
                    Click(form, "btnRead");
                    WaitTab(form, "tabSuccess");
                    Close(form);
                });
            }
        }

        [Fact]
        public void EctrCardIsReadAndSaved()
        {
            Isolated(() =>
            {
                string workDir = UseTestSettings();
                var form = StartMainForm();
                // The card goes in after the window is up, so reading starts by itself, with no
                // tabInserted step.
                using (new VirtualCard("ectr.json"))
                {
                    // The driver name and card number appear while the reading tab is still shown,
                    // before the success tab.
                    WaitUntil(() => Text(form, "labelDriver") == "ИВАНОВ ИВАН ИВАНОВИЧ");
                    Assert.Equal("tabReading", Tab(form));
                    Assert.Equal("RUD0000012345678", Text(form, "labelCardNumber"));
                    WaitTab(form, "tabSuccess");
                    Assert.Equal("Карта считана успешно", Text(form, "labelSuccess"));
                    // The close button counts down; seeing 4 shows the countdown runs, and the
                    // window then returns to tabMain with no click.
                    WaitUntil(() => Text(form, "btnToMainS") == "Закрыть (4)");
                    WaitTab(form, "tabMain");
                    // Single fails unless exactly one dump was written; its name is the card
                    // number, then groups of digits, then the UUU extension.
                    string dump = Directory.GetFiles(workDir).Single();
                    Assert.Matches(@"RUD0000012345678_\d\d-\d\d-\d{4}_\d\d-\d\d\.UUU$", dump);
                }
                Close(form);
            });
        }

        [Fact]
        public void SkziCardAsksForPin()
        {
            Isolated(() =>
            {
                string workDir = UseTestSettings();
                var form = StartMainForm();
                string state;
                using (var card = new VirtualCard("skzi.json"))
                {
                    // The state is kept so the same card, with its tries and PIN as left, can be
                    // put back below.
                    state = card.State;
                    EnterPin(form, "1111");
                    // One wrong PIN leaves 2 tries; the right PIN then reads the card and writes
                    // one file.
                    WaitUntil(() => Text(form, "labelPin") == "Некорректный PIN, число оставшихся попыток: 2");
                    EnterPin(form, "1234");
                    WaitTab(form, "tabSuccess");
                    WaitUntil(() => Directory.GetFiles(workDir).Length == 1);
                }
                WaitTab(form, "tabMain");
                // Put back with the same state, the card asks for its PIN again, and Cancel
                // returns to the main tab.
                using (new VirtualCard("skzi.json", state))
                {
                    WaitTab(form, "tabPin");
                    Click(form, "btnCancel");
                    WaitTab(form, "tabMain");
                }
                Close(form);
            });
        }

        [Fact]
        public void LockedCardIsUnlockedWithPuk()
        {
            Isolated(() =>
            {
                var form = StartMainForm();
                string state;
                using (var card = new VirtualCard("skzi.json"))
                {
                    state = card.State;
                    // The first two wrong PINs leave 2, then 1 tries; the third locks the card and
                    // shows tabLocked.
                    foreach (string left in new[] { "2", "1" })
                    {
                        EnterPin(form, "0000");
                        WaitUntil(() => Text(form, "labelPin").EndsWith(left));
                    }
                    EnterPin(form, "0000");
                    WaitTab(form, "tabLocked");
                    Click(form, "btnUnlock");
                    WaitTab(form, "tabUnlock");

                    // Each malformed entry is refused with a message box: a PUK that is not 8
                    // digits, a new PIN that is not 4 digits, then a letter in the PUK.
                    TryUnlock(form, "123", "5678");
                    Assert.Equal("PUK-код должен состоять из 8 цифр", CloseMessageBox());
                    TryUnlock(form, "12345678", "56");
                    Assert.Equal("Новый PIN-код должен состоять из 4 цифр", CloseMessageBox());
                    TryUnlock(form, "1234567a", "5678");
                    Assert.Equal("Новый PIN-код и PUK-код должны содержать только цифры", CloseMessageBox());

                    // A wrong PUK costs one PUK try and moves to tabError; UnlockCard brings the
                    // unlock page back for the next try with the right PUK.
                    TryUnlock(form, "87654321", "5678");
                    WaitTab(form, "tabError");
                    Assert.Equal("Неверный PUK! Число отавшихся попыток ввода: 2", Text(form, "labelErrorTitle"));
                    OnUi(form, () => form.readingControl.UnlockCard());
                    TryUnlock(form, "12345678", "5678");
                    WaitTab(form, "tabSuccess");
                    Assert.Equal("Карта успешно разблокирована", Text(form, "labelSuccess"));
                }
                WaitTab(form, "tabMain");
                // Settings are set just before the card is read; the card put back with the saved
                // state now takes the new PIN 5678.
                UseTestSettings();
                using (new VirtualCard("skzi.json", state))
                {
                    EnterPin(form, "5678");
                    WaitTab(form, "tabSuccess");
                }
                Close(form);
            });
        }

        [Fact]
        public void WrongPukEndsInFinalBlock()
        {
            // The card stays in for the whole session, so unlocking starts from tabInserted
            // without the PIN ever being blocked.
            using (new VirtualCard("skzi.json"))
                Isolated(() =>
                {
                    var form = StartMainForm();
                    WaitTab(form, "tabInserted");
                    // Each wrong PUK lowers the count by one, and the third ends in the final
                    // block title.
                    foreach (string title in new[] { "Неверный PUK! Число отавшихся попыток ввода: 2", "Неверный PUK! Число отавшихся попыток ввода: 1", "Карта окончательно заблокирована!" })
                    {
                        // UnlockCard is called before every try, since a wrong PUK leaves the
                        // unlock page for tabError.
                        OnUi(form, () => form.readingControl.UnlockCard());
                        TryUnlock(form, "00000000", "5678");
                        WaitUntil(() => Text(form, "labelErrorTitle") == title);
                    }
                    Close(form);
                });
        }

        [Fact]
        public void UnlockWithoutCardOrWhileReading()
        {
            Isolated(() =>
            {
                UseTestSettings();
                var form = StartMainForm();
                // With a reader but no card, the unlock page hides the PUK box and asks for a
                // locked card.
                WaitUntil(() => Text(form, "labelStatus") == "Вставьте карту в считыватель карт");
                OnUi(form, () => form.readingControl.UnlockCard());
                WaitTab(form, "tabUnlock");
                Assert.Equal("Вставьте заблокированную карту", Text(form, "labelUnlock"));
                Assert.False(OnUi(form, () => Find<TextBox>(form, "txPuk").Visible));
                using (new VirtualCard("ectr.json"))
                {
                    // Inserting the card while the unlock page is shown offers unlocking and shows
                    // the PUK box.
                    WaitUntil(() => Text(form, "labelUnlock") == "Разблокировать карту");
                    Assert.True(OnUi(form, () => Find<TextBox>(form, "txPuk").Visible));
                }
                // Removing the card leaves the unlock page for tabMain.
                WaitTab(form, "tabMain");
                using (new VirtualCard("ectr.json"))
                {
                    WaitTab(form, "tabReading");
                    // UnlockCard is posted rather than invoked because during reading it shows a
                    // modal message box, which would block Invoke; reading still ends on
                    // tabSuccess once the box is closed.
                    form.BeginInvoke(new Action(() => form.readingControl.UnlockCard()));
                    Assert.Equal("Дождитесь окончания считывания карты", CloseMessageBox());
                    WaitTab(form, "tabSuccess");
                }
                Close(form);
            });
        }

        [Fact]
        public void UnsupportedAndUnusableCards()
        {
            Isolated(() =>
            {
                var form = StartMainForm();
                using (new VirtualCard("noapp.json"))
                {
                    // A card the program does not support ends on tabError, and the window returns
                    // to tabMain when the card is removed.
                    WaitTab(form, "tabError");
                    Assert.Equal("Неподдерживаемый тип карты", Text(form, "labelErrorTitle"));
                }
                WaitTab(form, "tabMain");
                using (new VirtualCard("badatr.json"))
                {
                    WaitUntil(() => Text(form, "labelErrorTitle") == "Ошибка чтения карты");
                    // The read error text carries the failing code as a signed decimal number.
                    Assert.Contains("-2146435057", Text(form, "labelError"));
                }
                Close(form);
            });
        }

        [Fact]
        public void CardRemovedGoesToMainTab()
        {
            Isolated(() =>
            {
                // A main window closed earlier in the same session no longer hears the card.
                Close(StartMainForm());
                // The card is removed as soon as tabPin shows, and the open window must then go
                // back to tabMain.
                var form = StartMainForm();
                using (new VirtualCard("skzi.json"))
                    WaitTab(form, "tabPin");
                WaitTab(form, "tabMain");
                Close(form);
            });
        }
    }
}
