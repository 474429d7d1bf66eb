/*
 * Shows the running executable's appSettings entries in an editable grid and writes them back on
 * save. The grid is bound to the configuration's own elements, so edits reach _config without
 * copying.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp5
{
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : Window
    {
        private Configuration _config;

        public Window1()
        {
            InitializeComponent();
            _config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            datagrid_config.ItemsSource = _config.AppSettings.Settings.Cast<KeyValueConfigurationElement>().ToList();
        }

        private void Button_save(object sender, RoutedEventArgs e)
        {
            try
            {
                // Commits an unfinished cell edit first; otherwise the value still being typed
                // would be left out of the save.
                datagrid_config.CommitEdit(DataGridEditingUnit.Row, true);
                _config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("appSettings");
            }
            catch (Exception ex)
            {
                MessageBox.Show("config書き込みでエラー：" + ex.Message);
            }
        }
    }
}
