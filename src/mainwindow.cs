using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Win32;
using Path = System.IO.Path;

namespace SyteNor;

public partial class MainWindow : Window, IComponentConnector, IStyleConnector
{
	private ServerInfo? _sel;

	private bool _ready;

	private bool _loading;

	private CancellationTokenSource? _playCts;

	private CancellationTokenSource? _pingCts;

	private string? _pendingJoin;

	private Updater.Info? _update;

	internal TextBlock TopStats;

	internal Border SteamBadge;

	internal Ellipse SteamDot;

	internal TextBlock SteamText;

	internal Border UpdateBar;

	internal TextBlock UpdateText;

	internal RadioButton TabServers;

	internal Run CntServers;

	internal RadioButton TabFav;

	internal Run CntFav;

	internal RadioButton TabRecent;

	internal RadioButton TabMods;

	internal RadioButton TabCfg;

	internal Grid ServersView;

	internal TextBox Search;

	internal TextBlock SearchHint;

	internal CheckBox FFlame;

	internal CheckBox FPlayers;

	internal CheckBox FNoPass;

	internal ComboBox FPersp;

	internal ComboBox FModded;

	internal ComboBox FMap;

	internal ComboBox FSort;

	internal DataGrid ServerGrid;

	internal TextBlock EmptyText;

	internal TextBlock NoSel;

	internal Grid Details;

	internal TextBlock DName;

	internal WrapPanel DBadges;

	internal TextBlock DPlayers;

	internal TextBlock DTime;

	internal TextBlock DAddr;

	internal TextBlock DVer;

	internal TextBlock DPing;

	internal TextBlock DModsCount;

	internal Button BtnPlay;

	internal Button BtnFav;

	internal Button BtnLive;

	internal TextBlock DModsInfo;

	internal TextBlock DModsTitle;

	internal ItemsControl DMods;

	internal TextBlock DDesc;

	internal Border ModsView;

	internal TextBlock MyModsTitle;

	internal TextBlock MyModsInfo;

	internal TextBox ModSearch;

	internal TextBlock ModSearchHint;

	internal DataGrid ModsGrid;

	internal TextBlock ModsEmpty;

	internal ScrollViewer CfgView;

	internal TextBox CName;

	internal TextBox CPath;

	internal TextBlock CPathInfo;

	internal ComboBox CMode;

	internal TextBox CExtra;

	internal CheckBox CMin;

	internal TextBlock CVersion;

	internal Grid Overlay;

	internal TextBlock OvTitle;

	internal TextBlock OvText;

	internal ProgressBar OvBar;

	internal Button OvCancel;

	internal Button OvOk;

	internal Border Toast;

	internal TextBlock ToastText;

	private bool _contentLoaded;

	[DllImport("dwmapi.dll")]
	private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int value, int size);

	private readonly Settings S = Settings.Current;

	private List<ServerInfo> _all = new List<ServerInfo>();

	private Dictionary<string, ModInfo> _mods = new Dictionary<string, ModInfo>();

	private string _mode = "servers";

	private readonly DispatcherTimer _steamTimer = new DispatcherTimer
	{
		Interval = TimeSpan.FromMilliseconds(100.0)
	};

	private readonly DispatcherTimer _statusTimer = new DispatcherTimer
	{
		Interval = TimeSpan.FromSeconds(3.0)
	};

	private readonly DispatcherTimer _refreshTimer = new DispatcherTimer
	{
		Interval = TimeSpan.FromSeconds(60.0)
	};

	private readonly DispatcherTimer _updateTimer = new DispatcherTimer
	{
		Interval = TimeSpan.FromMinutes(30.0)
	};

	private readonly DispatcherTimer _toastTimer = new DispatcherTimer
	{
		Interval = TimeSpan.FromSeconds(3.5)
	};

	private string _ovMode = "";

	private List<MyModRow> _myMods = new List<MyModRow>();

	public MainWindow()
	{
		InitializeComponent();
		base.Title = "ZalviLio Launcher " + Updater.CurrentText;
		CVersion.Text = "ZalviLio Launcher v" + Updater.CurrentText;
		LoadCfgUi();
		_steamTimer.Tick += delegate
		{
			SteamMods.Pump();
		};
		_steamTimer.Start();
		_statusTimer.Tick += delegate
		{
			UpdateSteamBadge();
		};
		_statusTimer.Start();
		_refreshTimer.Tick += async delegate
		{
			if (_playCts == null && base.WindowState != WindowState.Minimized)
			{
				await LoadList(silent: true);
			}
		};
		_refreshTimer.Start();
		_updateTimer.Tick += async delegate
		{
			await CheckUpdate(startup: false);
		};
		_updateTimer.Start();
		_toastTimer.Tick += delegate
		{
			Toast.Visibility = Visibility.Collapsed;
			_toastTimer.Stop();
		};
		base.SourceInitialized += delegate
		{
			DarkTitleBar();
		};
		base.Loaded += async delegate
		{
			_ready = true;
			UpdateSteamBadge();
			await LoadList(silent: false);
			await CheckUpdate(startup: true);
		};
	}

	private void DarkTitleBar()
	{
		try
		{
			IntPtr intPtr = new WindowInteropHelper(this).Handle;
			int value = 1;
			if (DwmSetWindowAttribute(intPtr, 20, ref value, 4) != 0)
			{
				DwmSetWindowAttribute(intPtr, 19, ref value, 4);
			}
		}
		catch
		{
		}
	}

	private void ShowToast(string msg)
	{
		ToastText.Text = msg;
		Toast.Visibility = Visibility.Visible;
		_toastTimer.Stop();
		_toastTimer.Start();
	}

	private static void Open(string url)
	{
		try
		{
			Process.Start(new ProcessStartInfo(url)
			{
				UseShellExecute = true
			});
		}
		catch
		{
		}
	}

	private void UpdateSteamBadge()
	{
		bool flag;
		try
		{
			flag = Process.GetProcessesByName("steam").Length != 0;
		}
		catch
		{
			flag = false;
		}
		if (SteamMods.Ready)
		{
			SteamDot.Fill = Ui.Green;
			SteamText.Text = "Steam conectada";
		}
		else if (flag)
		{
			SteamDot.Fill = Ui.Green;
			SteamText.Text = "Steam aberta";
		}
		else
		{
			SteamDot.Fill = new SolidColorBrush(Color.FromRgb(239, 68, 68));
			SteamText.Text = "Steam fechada";
		}
	}

	private async Task LoadList(bool silent)
	{
		if (_loading)
		{
			return;
		}
		_loading = true;
		try
		{
			var (all, mods) = await Api.LoadAll();
			_mods = mods;
			foreach (ServerInfo item in all)
			{
				item.IsFavorite = S.Favorites.Contains(item.Key);
				string text = string.Join(" ", item.ModIds.Select((string id) => _mods.TryGetValue(id, out ModInfo value) ? value.Name : ""));
				item.SearchText = (item.Name + " " + item.Map + " " + item.Ip + ":" + item.Qport + " " + item.Address + " " + text).ToLowerInvariant();
			}
			Dictionary<string, int> old = _all.GroupBy((ServerInfo x) => x.Key).ToDictionary((IGrouping<string, ServerInfo> g) => g.Key, (IGrouping<string, ServerInfo> g) => g.First().Ping);
			foreach (ServerInfo server in all)
			{
				if (old.TryGetValue(server.Key, out var value))
				{
					server.Ping = value;
				}
			}
			_all = all;
			int num = all.Sum((ServerInfo s) => s.Players);
			TopStats.Text = all.Count + " servidores  ·  " + num + " jogadores";
			CntServers.Text = "  " + all.Count;
			string selectedMap = FMap.SelectedItem as string;
			List<string> list = all.Select((ServerInfo s) => s.Map)
				.Where((string m) => !string.IsNullOrWhiteSpace(m))
				.GroupBy((string m) => m, StringComparer.OrdinalIgnoreCase)
				.OrderByDescending((IGrouping<string, string> g) => g.Count())
				.Select((IGrouping<string, string> g) => g.Key)
				.ToList();
			list.Insert(0, "Todos os mapas");
			FMap.ItemsSource = list;
			((Selector)FMap).SelectedItem = ((selectedMap != null && list.Contains(selectedMap)) ? selectedMap : list[0]);
			ApplyFilter();
			StartPing();
			if (_pendingJoin != null)
			{
				string key = _pendingJoin;
				_pendingJoin = null;
				await Join(key);
			}
		}
		catch
		{
			if (!silent)
			{
				EmptyText.Text = "Não foi possível carregar a lista agora.\nConfira sua internet e clique em Atualizar lista.";
				EmptyText.Visibility = Visibility.Visible;
			}
		}
		finally
		{
			_loading = false;
		}
	}

	private void ApplyFilter()
	{
		if (!_ready && _all.Count == 0)
		{
			return;
		}
		IEnumerable<ServerInfo> enumerable = _all;
		if (_mode == "fav")
		{
			enumerable = enumerable.Where((ServerInfo s) => S.Favorites.Contains(s.Key));
		}
		List<string>? recent = null;
		if (_mode == "recent")
		{
			recent = S.Recent.Select((RecentEntry r) => r.Key).ToList();
			enumerable = enumerable.Where((ServerInfo s) => recent.Contains(s.Key));
		}
		string text = (Search.Text ?? "").Trim().ToLowerInvariant();
		SearchHint.Visibility = ((text.Length != 0) ? Visibility.Collapsed : Visibility.Visible);
		if (text.Length > 0)
		{
			string[] parts = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			enumerable = enumerable.Where((ServerInfo s) => parts.All((string p) => s.SearchText.Contains(p)));
		}
		if (FFlame.IsChecked == true)
		{
			enumerable = enumerable.Where((ServerInfo s) => s.Zalvilio);
		}
		if (FPlayers.IsChecked == true)
		{
			enumerable = enumerable.Where((ServerInfo s) => s.Players > 0);
		}
		if (FNoPass.IsChecked == true)
		{
			enumerable = enumerable.Where((ServerInfo s) => !s.Password);
		}
		if (FPersp.SelectedIndex == 1)
		{
			enumerable = enumerable.Where((ServerInfo s) => s.Fpp);
		}
		if (FPersp.SelectedIndex == 2)
		{
			enumerable = enumerable.Where((ServerInfo s) => !s.Fpp);
		}
		if (FModded.SelectedIndex == 1)
		{
			enumerable = enumerable.Where((ServerInfo s) => s.ModsShown > 0);
		}
		if (FModded.SelectedIndex == 2)
		{
			enumerable = enumerable.Where((ServerInfo s) => s.ModsShown == 0);
		}
		if (FMap.SelectedIndex > 0 && FMap.SelectedItem is string map)
		{
			enumerable = enumerable.Where((ServerInfo s) => string.Equals(s.Map, map, StringComparison.OrdinalIgnoreCase));
		}
		IOrderedEnumerable<ServerInfo> orderedEnumerable;
		if (recent != null)
		{
			enumerable = enumerable.OrderBy((ServerInfo s) => recent.IndexOf(s.Key));
		}
		else
		{
			switch (FSort.SelectedIndex)
			{
			case 1:
				orderedEnumerable = enumerable.OrderBy((ServerInfo s) => s.Name, StringComparer.OrdinalIgnoreCase);
				break;
			case 2:
				orderedEnumerable = enumerable.OrderByDescending((ServerInfo s) => s.ModsShown).ThenByDescending((ServerInfo s) => s.Players);
				break;
			case 3:
				orderedEnumerable = enumerable.OrderBy((ServerInfo s) => s.ModsShown).ThenByDescending((ServerInfo s) => s.Players);
				break;
			case 4:
				orderedEnumerable = enumerable.OrderBy((ServerInfo s) => s.PingSort).ThenByDescending((ServerInfo s) => s.Players);
				break;
			default:
				orderedEnumerable = enumerable.OrderByDescending((ServerInfo s) => s.Players).ThenByDescending((ServerInfo s) => s.Zalvilio);
				break;
			}
			enumerable = orderedEnumerable;
		}
		List<ServerInfo> list = enumerable.ToList();
		string keepKey = _sel?.Key;
		ServerGrid.ItemsSource = list;
		CntFav.Text = ((S.Favorites.Count > 0) ? ("  " + _all.Count((ServerInfo s) => s.IsFavorite)) : "");
		if (list.Count == 0)
		{
			TextBlock emptyText = EmptyText;
			string emptyMessage;
			switch (_mode)
			{
			default:
				emptyMessage = ((_all.Count == 0) ? "Carregando servidores..." : "Nenhum servidor com esses filtros.");
				break;
			case "fav":
				emptyMessage = "Nenhum favorito online.\nClique na ☆ de um servidor para favoritar.";
				break;
			case "recent":
				emptyMessage = "Você ainda não jogou em nenhum servidor pelo launcher.";
				break;
			}
			emptyText.Text = emptyMessage;
			EmptyText.Visibility = Visibility.Visible;
		}
		else
		{
			EmptyText.Visibility = Visibility.Collapsed;
		}
		if (keepKey != null)
		{
			ServerInfo serverInfo = list.FirstOrDefault((ServerInfo s) => s.Key == keepKey);
			if (serverInfo != null)
			{
				ServerGrid.SelectedItem = serverInfo;
				return;
			}
			ServerInfo known = _all.FirstOrDefault((ServerInfo s) => s.Key == keepKey);
			if (known != null)
			{
				ShowDetails(known);
			}
		}
	}

	private void Filter_Changed(object sender, RoutedEventArgs e)
	{
		if (_ready)
		{
			ApplyFilter();
		}
	}

	private void Tab_Checked(object sender, RoutedEventArgs e)
	{
		if (!_ready || !(sender is RadioButton radioButton))
		{
			return;
		}
		string text = radioButton.Tag as string ?? "servers";
		ServersView.Visibility = ((text == "servers" || text == "fav" || text == "recent") ? Visibility.Visible : Visibility.Collapsed);
		ModsView.Visibility = ((text == "mods") ? Visibility.Visible : Visibility.Collapsed);
		CfgView.Visibility = ((text == "cfg") ? Visibility.Visible : Visibility.Collapsed);
		if (text == "servers" || text == "fav" || text == "recent")
		{
			_mode = text;
			ApplyFilter();
		}
		else if (text == "mods")
		{
			LoadMyMods();
		}
		else if (text == "cfg")
		{
			LoadCfgUi();
		}
	}

	private async void Reload_Click(object sender, RoutedEventArgs e)
	{
		await LoadList(silent: false);
		ShowToast("Lista atualizada.");
	}

	private void Grid_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (ServerGrid.SelectedItem is ServerInfo s)
		{
			ShowDetails(s);
		}
	}

	private async void Grid_DoubleClick(object sender, MouseButtonEventArgs e)
	{
		if (e.OriginalSource is DependencyObject d && FindParent<DataGridRow>(d) != null && _sel != null)
		{
			await Play(_sel);
		}
	}

	/// <summary>
	/// The first T above d in the visual tree, or null.
	/// </summary>
	private static T? FindParent<T>(DependencyObject? d) where T : DependencyObject
	{
		while (d != null && d is not T)
		{
			d = VisualTreeHelper.GetParent(d);
		}
		return d as T;
	}

	private string ModName(string id)
	{
		if (!_mods.TryGetValue(id, out ModInfo value) || string.IsNullOrWhiteSpace(value.Name))
		{
			return "Mod " + id;
		}
		return value.Name;
	}

	private void ShowDetails(ServerInfo s, List<ModRef>? mods = null)
	{
		_sel = s;
		NoSel.Visibility = Visibility.Collapsed;
		Details.Visibility = Visibility.Visible;
		DName.Text = s.Name;
		DPlayers.Text = s.PlayersText;
		DTime.Text = s.TimeText;
		DAddr.Text = s.Address;
		DAddr.ToolTip = "Jogo: " + s.Address + "\nQuery: " + s.Key;
		DVer.Text = (string.IsNullOrEmpty(s.Version) ? "–" : s.Version);
		DPing.Text = s.PingText;
		DPing.Foreground = s.PingBrush;
		DModsCount.Text = ((s.ModsShown == 0) ? "Vanilla" : s.ModsShown.ToString());
		DDesc.Text = s.Description ?? "";
		BtnFav.Content = (s.IsFavorite ? "★ Favorito" : "☆ Favoritar");
		DBadges.Children.Clear();
		if (s.Zalvilio)
		{
			DBadges.Children.Add(Badge("ZalviLio", orange: true));
		}
		if (!string.IsNullOrWhiteSpace(s.Map))
		{
			DBadges.Children.Add(Badge(s.Map, orange: false));
		}
		DBadges.Children.Add(Badge(s.Perspective, orange: false));
		if (s.Password)
		{
			DBadges.Children.Add(Badge("🔒 Senha", orange: false));
		}
		if (s.Battleye)
		{
			DBadges.Children.Add(Badge("BattlEye", orange: false));
		}
		if (mods == null)
		{
			mods = s.ModIds.Select((string id) => new ModRef(id, ModName(id))).ToList();
		}
		string workshopDir = Paths.WorkshopDir();
		List<ModRow> list = mods.Select(delegate(ModRef m)
		{
			bool flag = workshopDir != null && Directory.Exists(Path.Combine(workshopDir, m.Id));
			_mods.TryGetValue(m.Id, out ModInfo value);
			return new ModRow
			{
				Id = m.Id,
				Name = m.Name,
				Status = (flag ? "✓ baixado" : "vai baixar"),
				StatusBrush = (flag ? Ui.Green : Ui.Yellow)
			};
		}).ToList();
		DMods.ItemsSource = list;
		int num = list.Count((ModRow r) => r.StatusBrush == Ui.Yellow);
		DModsTitle.Text = "MODS (" + list.Count + ")";
		DModsInfo.Text = ((list.Count == 0) ? "Vanilla, sem mods" : ((num == 0) ? "todos baixados" : $"{num} para baixar"));
	}

	private static Border Badge(string text, bool orange)
	{
		return new Border
		{
			Background = new SolidColorBrush(orange ? Color.FromRgb(42, 20, 8) : Color.FromRgb(26, 26, 26)),
			BorderBrush = new SolidColorBrush(orange ? Color.FromRgb(90, 42, 16) : Color.FromRgb(44, 44, 44)),
			BorderThickness = new Thickness(1.0),
			CornerRadius = new CornerRadius(6.0),
			Padding = new Thickness(7.0, 2.0, 7.0, 2.0),
			Margin = new Thickness(0.0, 0.0, 6.0, 4.0),
			Child = new TextBlock
			{
				Text = text,
				FontSize = 11.0,
				FontWeight = FontWeights.SemiBold,
				Foreground = (orange ? Ui.Orange : new SolidColorBrush(Color.FromRgb(170, 170, 170)))
			}
		};
	}

	private void ModRow_Click(object sender, MouseButtonEventArgs e)
	{
		if (sender is FrameworkElement { Tag: string tag })
		{
			Open("https://steamcommunity.com/sharedfiles/filedetails/?id=" + tag);
		}
	}

	private void ToggleFav(ServerInfo s)
	{
		if (S.Favorites.Contains(s.Key))
		{
			S.Favorites.Remove(s.Key);
		}
		else
		{
			S.Favorites.Add(s.Key);
		}
		S.Save();
		s.IsFavorite = S.Favorites.Contains(s.Key);
		foreach (ServerInfo item in _all.Where((ServerInfo x) => x.Key == s.Key))
		{
			item.IsFavorite = s.IsFavorite;
		}
		if (_sel != null && _sel.Key == s.Key)
		{
			BtnFav.Content = (s.IsFavorite ? "★ Favorito" : "☆ Favoritar");
		}
		CntFav.Text = ((S.Favorites.Count > 0) ? ("  " + _all.Count((ServerInfo x) => x.IsFavorite)) : "");
		if (_mode == "fav")
		{
			ApplyFilter();
		}
	}

	private void Star_Click(object sender, RoutedEventArgs e)
	{
		if (sender is FrameworkElement { Tag: ServerInfo s })
		{
			ToggleFav(s);
		}
		e.Handled = true;
	}

	private void FavDetail_Click(object sender, RoutedEventArgs e)
	{
		if (_sel != null)
		{
			ToggleFav(_sel);
		}
	}

	private void Copy_Click(object sender, RoutedEventArgs e)
	{
		if (_sel != null)
		{
			try
			{
				Clipboard.SetText(_sel.Address);
				ShowToast("IP copiado: " + _sel.Address);
			}
			catch
			{
			}
		}
	}

	private async void Live_Click(object sender, RoutedEventArgs e)
	{
		if (_sel == null)
		{
			return;
		}
		ServerInfo s = _sel;
		BtnLive.IsEnabled = false;
		BtnLive.Content = "...";
		(ServerInfo, List<ModRef>)? tuple = await Api.Live(s.Ip, s.Qport);
		BtnLive.IsEnabled = true;
		BtnLive.Content = "Atualizar";
		if (!tuple.HasValue)
		{
			ShowToast("O servidor não respondeu agora.");
			return;
		}
		var (item, mods) = tuple.Value;
		CopyInto(s, item);
		ShowDetails(s, mods);
		ShowToast("Servidor atualizado.");
	}

	private static void CopyInto(ServerInfo dst, ServerInfo src)
	{
		dst.Name = src.Name;
		dst.Map = src.Map;
		dst.Players = src.Players;
		dst.Max = src.Max;
		dst.Version = src.Version;
		dst.Password = src.Password;
		dst.Fpp = src.Fpp;
		dst.Time = src.Time;
		dst.Gport = ((src.Gport > 0) ? src.Gport : dst.Gport);
		dst.ModIds = src.ModIds;
		dst.ModsCount = src.ModIds.Count;
		dst.Description = src.Description;
	}

	private async void Play_Click(object sender, RoutedEventArgs e)
	{
		if (_sel != null)
		{
			await Play(_sel);
		}
	}

	private async Task Play(ServerInfo s)
	{
		if (_playCts != null)
		{
			return;
		}
		string dayzDir = Paths.DayzDir();
		if (dayzDir == null)
		{
			ShowMessage("DayZ não encontrado", "Não achei a pasta do DayZ neste PC.\nInstale o DayZ pela Steam ou escolha a pasta em Configurações.");
			TabCfg.IsChecked = true;
			return;
		}
		string pw = null;
		if (s.Password)
		{
			pw = AskPassword(s.Name);
			if (pw == null)
			{
				return;
			}
		}
		_playCts = new CancellationTokenSource();
		CancellationToken token = _playCts.Token;
		ShowProgress("Entrando em " + s.Name, "Conferindo os mods do servidor...", 0.0, cancel: true);
		try
		{
			(ServerInfo, List<ModRef>)? tuple = await Api.Live(s.Ip, s.Qport);
			List<ModRef> mods;
			if (tuple.HasValue)
			{
				(ServerInfo, List<ModRef>) live = tuple.Value;
				ServerInfo item = live.Item1;
				CopyInto(s, item);
				mods = live.Item2;
			}
			else
			{
				mods = s.ModIds.Select((string id) => new ModRef(id, ModName(id))).ToList();
			}
			token.ThrowIfCancellationRequested();
			List<string> recentReady = new List<string>();
			if (mods.Count > 0)
			{
				OvText.Text = "Conectando na Steam...";
				if (!SteamMods.Init())
				{
					throw new LauncherException(SteamMods.Error);
				}
				UpdateSteamBadge();
				if (string.IsNullOrWhiteSpace(S.PlayerName))
				{
					S.PlayerName = SteamMods.PersonaName();
					S.Save();
				}
				await SteamMods.EnsureDownloaded(mods, delegate(string t, double p)
				{
					OvText.Text = t;
					OvBar.Value = p;
				}, token);
				OvText.Text = "Preparando os mods...";
				List<(string, string)> list = new List<(string, string)>();
				foreach (ModRef mod in mods)
				{
					string folder = SteamMods.InstallFolder(mod.Id) ?? throw new LauncherException("A Steam não informou a pasta do mod " + mod.Name + ". Tente de novo.");
					list.Add((mod.Id, folder));
				}
				GameLauncher.LinkMods(dayzDir, list);
				recentReady = mods.Select((ModRef m) => m.Id).ToList();
			}
			token.ThrowIfCancellationRequested();
			SteamMods.Shutdown();
			UpdateSteamBadge();
			OvText.Text = "Abrindo o DayZ...";
			OvBar.Value = 1.0;
			GameLauncher.Start(dayzDir, s, recentReady, pw);
			AddRecent(s);
			await Task.Delay(1800);
			HideOverlay();
			if (S.MinimizeOnPlay)
			{
				base.WindowState = WindowState.Minimized;
			}
		}
		catch (OperationCanceledException)
		{
			HideOverlay();
			ShowToast("Cancelado.");
		}
		catch (LauncherException lex)
		{
			ShowMessage("Não deu para entrar", lex.Message);
		}
		catch (Exception ex)
		{
			ShowMessage("Erro", ex.Message);
		}
		finally
		{
			_playCts?.Dispose();
			_playCts = null;
			if (_sel == s)
			{
				ShowDetails(s);
			}
		}
	}

	private void AddRecent(ServerInfo s)
	{
		S.Recent.RemoveAll((RecentEntry r) => r.Key == s.Key);
		S.Recent.Insert(0, new RecentEntry
		{
			Key = s.Key,
			Name = s.Name,
			At = DateTime.Now
		});
		if (S.Recent.Count > 30)
		{
			S.Recent.RemoveRange(30, S.Recent.Count - 30);
		}
		S.Save();
	}

	private string? AskPassword(string serverName)
	{
		Window window = new Window
		{
			Title = "Senha do servidor",
			Width = 420.0,
			SizeToContent = SizeToContent.Height,
			WindowStartupLocation = WindowStartupLocation.CenterOwner,
			Owner = this,
			ResizeMode = ResizeMode.NoResize,
			Background = new SolidColorBrush(Color.FromRgb(18, 18, 18)),
			Foreground = Brushes.White,
			ShowInTaskbar = false
		};
		PasswordBox pb = new PasswordBox
		{
			Margin = new Thickness(0.0, 10.0, 0.0, 16.0),
			Height = 36.0
		};
		string? result = null;
		Button btnOk = new Button
		{
			Content = "Entrar",
			Style = (Style)FindResource("Primary"),
			Padding = new Thickness(22.0, 8.0, 22.0, 8.0),
			IsDefault = true
		};
		Button btnCancel = new Button
		{
			Content = "Cancelar",
			Margin = new Thickness(0.0, 0.0, 8.0, 0.0),
			IsCancel = true
		};
		btnOk.Click += delegate
		{
			result = pb.Password;
			window.DialogResult = true;
		};
		StackPanel child = new StackPanel
		{
			Orientation = Orientation.Horizontal,
			HorizontalAlignment = HorizontalAlignment.Right,
			Children =
			{
				btnCancel,
				btnOk
			}
		};
		window.Content = new StackPanel
		{
			Margin = new Thickness(20.0),
			Children =
			{
				new TextBlock
				{
					Text = "Este servidor tem senha:",
					Foreground = Brushes.Gray,
					FontSize = 12.0
				},
				new TextBlock
				{
					Text = serverName,
					FontWeight = FontWeights.Bold,
					FontSize = 14.0,
					TextWrapping = TextWrapping.Wrap,
					Margin = new Thickness(0.0, 2.0, 0.0, 0.0)
				},
				pb,
				child
			}
		};
		window.Loaded += delegate
		{
			pb.Focus();
		};
		if (!window.ShowDialog().GetValueOrDefault())
		{
			return null;
		}
		return result;
	}

	public string OverlayMode => _ovMode;

	private void ShowProgress(string title, string text, double pct, bool cancel)
	{
		_ovMode = "progress";
		OvTitle.Text = title;
		OvText.Text = text;
		OvBar.Value = pct;
		OvBar.Visibility = Visibility.Visible;
		OvCancel.Visibility = (cancel ? Visibility.Visible : Visibility.Collapsed);
		OvOk.Visibility = Visibility.Collapsed;
		Overlay.Visibility = Visibility.Visible;
	}

	private void ShowMessage(string title, string text)
	{
		_ovMode = "msg";
		OvTitle.Text = title;
		OvText.Text = text;
		OvBar.Visibility = Visibility.Collapsed;
		OvCancel.Visibility = Visibility.Collapsed;
		OvOk.Visibility = Visibility.Visible;
		Overlay.Visibility = Visibility.Visible;
	}

	private void HideOverlay()
	{
		_ovMode = "";
		Overlay.Visibility = Visibility.Collapsed;
	}

	private void OvCancel_Click(object sender, RoutedEventArgs e)
	{
		_playCts?.Cancel();
		if (_playCts == null)
		{
			HideOverlay();
		}
	}

	private void OvOk_Click(object sender, RoutedEventArgs e)
	{
		HideOverlay();
	}

	public async void HandleMessage(string msg)
	{
		if (base.WindowState == WindowState.Minimized)
		{
			base.WindowState = WindowState.Normal;
		}
		Activate();
		base.Topmost = true;
		base.Topmost = false;
		if (msg == "show")
		{
			return;
		}
		Match m = Regex.Match(msg, "(\\d{1,3}(?:\\.\\d{1,3}){3})[:/](\\d{2,5})");
		if (!m.Success)
		{
			return;
		}
		string key = m.Groups[1].Value + ":" + m.Groups[2].Value;
		if (_all.Count == 0)
		{
			_pendingJoin = key;
		}
		else
		{
			await Join(key);
		}
	}

	private async Task Join(string key)
	{
		TabServers.IsChecked = true;
		string[] array = key.Split(':');
		string ip = array[0];
		int qport = int.Parse(array[1]);
		ServerInfo s = _all.FirstOrDefault((ServerInfo x) => x.Ip == ip && (x.Qport == qport || x.GamePort == qport));
		List<ModRef>? mods = null;
		if (s == null)
		{
			ShowProgress("Procurando servidor", ip + ":" + qport, 0.0, cancel: false);
			(ServerInfo, List<ModRef>)? tuple = await Api.Find(ip, qport);
			HideOverlay();
			if (!tuple.HasValue)
			{
				ShowMessage("Servidor não encontrado", string.Concat("O servidor ", ip + ":" + qport, " não respondeu.\nConfira se ele está ligado e se a porta é a de query."));
				return;
			}
			s = tuple.Value.Item1;
			mods = tuple.Value.Item2;
			s.IsFavorite = S.Favorites.Contains(s.Key);
			_all.Add(s);
			ApplyFilter();
		}
		((Selector)ServerGrid).SelectedItem = s;
		ServerGrid.ScrollIntoView(s);
		ShowDetails(s, mods);
		if (MessageBox.Show(this, "Entrar no servidor?\n\n" + s.Name + "\n" + s.Address, "ZalviLio Launcher", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
		{
			await Play(s);
		}
	}

	private async Task LoadMyMods()
	{
		string dir = Paths.WorkshopDir();
		ModsGrid.ItemsSource = null;
		if (dir == null || !Directory.Exists(dir))
		{
			MyModsInfo.Text = "";
			ModsEmpty.Text = ((dir == null) ? "DayZ não encontrado. Confira a pasta em Configurações." : "Nenhum mod baixado ainda.");
			ModsEmpty.Visibility = Visibility.Visible;
			return;
		}
		ModsEmpty.Text = "Lendo os mods...";
		ModsEmpty.Visibility = Visibility.Visible;
		Dictionary<string, int> used = new Dictionary<string, int>();
		foreach (ServerInfo item in _all)
		{
			foreach (string modId in item.ModIds.Distinct())
			{
				used[modId] = (used.TryGetValue(modId, out var value) ? (value + 1) : 1);
			}
		}
		Dictionary<string, string> names = _mods.ToDictionary((KeyValuePair<string, ModInfo> k) => k.Key, (KeyValuePair<string, ModInfo> v) => v.Value.Name);
		_myMods = await Task.Run(() => (from m in (from d in Directory.GetDirectories(dir)
				select new
				{
					folder = d,
					id = Path.GetFileName(d)
				} into x
				where ulong.TryParse(x.id, out var _)
				select new MyModRow
				{
					Id = x.id,
					Folder = x.folder,
					Name = (names.TryGetValue(x.id, out var knownName) && !string.IsNullOrWhiteSpace(knownName)) ? knownName : (MetaName(x.folder) ?? ("Mod " + x.id)),
					Size = DirSize(x.folder),
					UsedBy = (used.TryGetValue(x.id, out var count) ? count : 0)
				}).ToList()
				orderby m.Size descending
				select m).ToList());
		bool steamRunning;
		try
		{
			steamRunning = Process.GetProcessesByName("steam").Length != 0;
		}
		catch
		{
			steamRunning = false;
		}
		if (steamRunning && _playCts == null)
		{
			bool ready = SteamMods.Ready;
			if (SteamMods.Init())
			{
				foreach (MyModRow myMod in _myMods)
				{
					(string, Brush) tuple = SteamMods.StatusOf(myMod.Id);
					myMod.Status = tuple.Item1;
					myMod.StatusBrush = tuple.Item2;
				}
				if (!ready)
				{
					SteamMods.Shutdown();
				}
			}
		}
		long num = _myMods.Sum((MyModRow m) => m.Size);
		MyModsTitle.Text = "Mods baixados (" + _myMods.Count + ")";
		MyModsInfo.Text = "Total " + Ui.Bytes(num) + "  ·  " + _myMods.Count((MyModRow m) => m.UsedBy == 0) + " sem uso nos servidores da lista";
		ModsEmpty.Visibility = ((_myMods.Count == 0) ? Visibility.Visible : Visibility.Collapsed);
		ModsEmpty.Text = "Nenhum mod baixado ainda.";
		ApplyModSearch();
	}

	private static string? MetaName(string dir)
	{
		try
		{
			string path = Path.Combine(dir, "meta.cpp");
			if (!File.Exists(path))
			{
				return null;
			}
			Match match = Regex.Match(File.ReadAllText(path), "name\\s*=\\s*\"([^\"]+)\"");
			if (!match.Success)
			{
				return null;
			}
			return match.Groups[1].Value;
		}
		catch
		{
			return null;
		}
	}

	private static long DirSize(string dir)
	{
		long num = 0L;
		try
		{
			foreach (FileInfo item in new DirectoryInfo(dir).EnumerateFiles("*", new EnumerationOptions
			{
				RecurseSubdirectories = true,
				IgnoreInaccessible = true,
				AttributesToSkip = FileAttributes.ReparsePoint
			}))
			{
				num += item.Length;
			}
			return num;
		}
		catch
		{
			return num;
		}
	}

	private void ModSearch_Changed(object sender, TextChangedEventArgs e)
	{
		if (_ready)
		{
			ApplyModSearch();
		}
	}

	private void ApplyModSearch()
	{
		string text = (ModSearch.Text ?? "").Trim().ToLowerInvariant();
		ModSearchHint.Visibility = ((text.Length != 0) ? Visibility.Collapsed : Visibility.Visible);
		string[] parts = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		List<MyModRow> list = ((parts.Length == 0) ? _myMods : _myMods.Where((MyModRow m) => parts.All((string p) => (m.Name + " " + m.Id).ToLowerInvariant().Contains(p))).ToList());
		ModsGrid.ItemsSource = list;
		if (_myMods.Count > 0 && list.Count == 0)
		{
			ModsEmpty.Text = "Nenhum mod com \"" + ModSearch.Text.Trim() + "\".";
			ModsEmpty.Visibility = Visibility.Visible;
		}
		else if (_myMods.Count > 0)
		{
			ModsEmpty.Visibility = Visibility.Collapsed;
		}
	}

	private async void ReloadMods_Click(object sender, RoutedEventArgs e)
	{
		await LoadMyMods();
	}

	private void OpenWorkshop_Click(object sender, RoutedEventArgs e)
	{
		string text = Paths.WorkshopDir();
		if (text != null && Directory.Exists(text))
		{
			Open(text);
		}
		else
		{
			ShowToast("Pasta da Workshop não encontrada.");
		}
	}

	private void ModWorkshop_Click(object sender, RoutedEventArgs e)
	{
		if (sender is FrameworkElement { Tag: MyModRow tag })
		{
			Open("https://steamcommunity.com/sharedfiles/filedetails/?id=" + tag.Id);
		}
	}

	private void ModFolder_Click(object sender, RoutedEventArgs e)
	{
		if (sender is FrameworkElement { Tag: MyModRow tag } && Directory.Exists(tag.Folder))
		{
			Open(tag.Folder);
		}
	}

	private async void ModRemove_Click(object sender, RoutedEventArgs e)
	{
		if (sender is not FrameworkElement { Tag: MyModRow tag })
		{
			return;
		}
		if (MessageBox.Show(this, "Remover o mod?\n\n" + tag.Name + " (" + tag.SizeText + ")\n\nEle sai da sua Steam. Se entrar num servidor que usa, o launcher baixa de novo.", "Remover mod", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
		{
			await RemoveMods(new List<MyModRow> { tag });
		}
	}

	private async void RemoveUnused_Click(object sender, RoutedEventArgs e)
	{
		List<MyModRow> unused = _myMods.Where((MyModRow m) => m.UsedBy == 0).ToList();
		if (unused.Count == 0)
		{
			ShowToast("Todos os seus mods estão em uso em algum servidor.");
		}
		else if (MessageBox.Show(this, "Remover " + unused.Count + " mods que nenhum servidor da lista usa?\n\nLibera " + Ui.Bytes(unused.Sum((MyModRow m) => m.Size)) + ".\n\n" + string.Join("\n", from m in unused.Take(15)
			select "• " + m.Name) + ((unused.Count > 15) ? "\n..." : ""), "Remover mods sem uso", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
		{
			await RemoveMods(unused);
		}
	}

	private async Task RemoveMods(List<MyModRow> mods)
	{
		if (!SteamMods.Init())
		{
			ShowMessage("Steam", SteamMods.Error);
			return;
		}
		string dayzDir = Paths.DayzDir();
		int failed = 0;
		foreach (MyModRow mod in mods)
		{
			try
			{
				SteamMods.Unsubscribe(mod.Id);
				GameLauncher.RemoveLinks(dayzDir, mod.Id);
			}
			catch
			{
				failed++;
			}
		}
		await Task.Delay(1500);
		SteamMods.Shutdown();
		UpdateSteamBadge();
		ShowToast((failed > 0) ? (failed + " de " + mods.Count + " mods não puderam ser removidos.") : (mods.Count == 1) ? "Mod removido. A Steam apaga os arquivos em instantes." : (mods.Count + " mods removidos. A Steam apaga os arquivos em instantes."));
		await Task.Delay(2500);
		await LoadMyMods();
	}

	private void StartPing()
	{
		_pingCts?.Cancel();
		CancellationTokenSource cts = (_pingCts = new CancellationTokenSource());
		List<ServerInfo> list = _all.ToList();
		_ = Task.Run(async delegate
		{
			await Pinger.MeasureAll(list, delegate(ServerInfo s, int ms)
			{
				Dispatcher.InvokeAsync(delegate
				{
					s.Ping = ms;
					if (_sel == s)
					{
						DPing.Text = s.PingText;
						DPing.Foreground = s.PingBrush;
					}
				});
			}, cts.Token);
			if (!cts.IsCancellationRequested)
			{
				await Dispatcher.InvokeAsync(delegate
				{
					if (FSort.SelectedIndex == 4)
					{
						ApplyFilter();
					}
				});
			}
		});
	}

	private string? CtxId(object sender)
	{
		if (sender is FrameworkElement frameworkElement)
		{
			if (frameworkElement.Tag is string { Length: >0 } text)
			{
				return text;
			}
			if (frameworkElement.DataContext is ModRow modRow)
			{
				return modRow.Id;
			}
			if (frameworkElement.DataContext is MyModRow myModRow)
			{
				return myModRow.Id;
			}
		}
		return (ModsGrid.SelectedItem as MyModRow)?.Id;
	}

	private string CtxName(string id)
	{
		return _myMods.FirstOrDefault((MyModRow m) => m.Id == id)?.Name ?? ModName(id);
	}

	private void Ctx_Workshop(object sender, RoutedEventArgs e)
	{
		string text = CtxId(sender);
		if (text != null)
		{
			Open("https://steamcommunity.com/sharedfiles/filedetails/?id=" + text);
		}
	}

	private void Ctx_Folder(object sender, RoutedEventArgs e)
	{
		string text = CtxId(sender);
		if (text != null)
		{
			string folder = SteamMods.InstallFolder(text);
			if (folder != null)
			{
				Open(folder);
			}
			else
			{
				ShowToast("Esse mod ainda não foi baixado.");
			}
		}
	}

	private async void Ctx_Repair(object sender, RoutedEventArgs e)
	{
		string text = CtxId(sender);
		if (text != null)
		{
			await RepairMod(text);
		}
	}

	private async void ModRepair_Click(object sender, RoutedEventArgs e)
	{
		if (sender is FrameworkElement { Tag: MyModRow tag })
		{
			await RepairMod(tag.Id);
		}
	}

	private async void Ctx_Remove(object sender, RoutedEventArgs e)
	{
		string id = CtxId(sender);
		if (id == null)
		{
			return;
		}
		MyModRow myModRow = _myMods.FirstOrDefault((MyModRow m) => m.Id == id) ?? new MyModRow
		{
			Id = id,
			Name = CtxName(id)
		};
		MyModRow row = myModRow;
		if (MessageBox.Show(this, "Remover o mod?\n\n" + row.Name + "\n\nEle sai da sua Steam. Se entrar num servidor que usa, o launcher baixa de novo.", "Remover mod", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
		{
			await RemoveMods(new List<MyModRow> { row });
			if (_sel != null)
			{
				ShowDetails(_sel);
			}
		}
	}

	private async Task RepairMod(string id)
	{
		if (_playCts != null)
		{
			return;
		}
		string name = CtxName(id);
		if (MessageBox.Show(this, "Reparar o mod?\n\n" + name + "\n\nApaga os arquivos dele e baixa tudo de novo pela Steam.", "Reparar mod", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
		{
			return;
		}
		_playCts = new CancellationTokenSource();
		ShowProgress("Reparando " + name, "Preparando...", 0.0, cancel: true);
		try
		{
			GameLauncher.RemoveLinks(Paths.DayzDir(), id);
			await SteamMods.Repair(new ModRef(id, name), delegate(string t, double p)
			{
				OvText.Text = t;
				OvBar.Value = p;
			}, _playCts.Token);
			SteamMods.Shutdown();
			HideOverlay();
			ShowToast(name + " reparado.");
		}
		catch (OperationCanceledException)
		{
			HideOverlay();
			ShowToast("Cancelado.");
		}
		catch (Exception ex)
		{
			ShowMessage("Reparar mod", ex.Message);
		}
		finally
		{
			SteamMods.Shutdown();
			UpdateSteamBadge();
			_playCts?.Dispose();
			_playCts = null;
		}
		if (ModsView.Visibility == Visibility.Visible)
		{
			await LoadMyMods();
		}
		if (_sel != null)
		{
			ShowDetails(_sel);
		}
	}

	private async void CheckAllMods_Click(object sender, RoutedEventArgs e)
	{
		if (_playCts != null)
		{
			return;
		}
		if (_myMods.Count == 0)
		{
			await LoadMyMods();
		}
		if (_myMods.Count == 0)
		{
			ShowToast("Nenhum mod baixado.");
			return;
		}
		if (!SteamMods.Init())
		{
			ShowMessage("Steam", SteamMods.Error);
			return;
		}
		UpdateSteamBadge();
		_playCts = new CancellationTokenSource();
		ShowProgress("Verificando atualizações", "Conferindo " + _myMods.Count + " mods na Steam...", 0.0, cancel: true);
		try
		{
			List<ModRef> mods = _myMods.Select((MyModRow m) => new ModRef(m.Id, m.Name)).ToList();
			await SteamMods.EnsureDownloaded(mods, delegate(string t, double p)
			{
				OvText.Text = t;
				OvBar.Value = p;
			}, _playCts.Token, forceCheck: true);
			HideOverlay();
			ShowToast("Todos os " + mods.Count + " mods estão atualizados.");
		}
		catch (OperationCanceledException)
		{
			HideOverlay();
			ShowToast("Cancelado.");
		}
		catch (Exception ex)
		{
			ShowMessage("Verificar atualizações", ex.Message);
		}
		finally
		{
			SteamMods.Shutdown();
			UpdateSteamBadge();
			_playCts?.Dispose();
			_playCts = null;
		}
		await LoadMyMods();
	}

	private void LoadCfgUi()
	{
		CName.Text = S.PlayerName;
		CPath.Text = (string.IsNullOrWhiteSpace(S.DayzPath) ? (Paths.Detect() ?? "") : S.DayzPath);
		((Selector)CMode).SelectedIndex = ((S.LaunchMode == "nobe") ? 1 : 0);
		CExtra.Text = S.ExtraParams;
		CMin.IsChecked = S.MinimizeOnPlay;
		CheckPathInfo();
	}

	private void CheckPathInfo()
	{
		string path = CPath.Text.Trim();
		if (path.Length > 0 && File.Exists(Path.Combine(path, "DayZ_x64.exe")))
		{
			CPathInfo.Text = "✓ DayZ encontrado.";
			CPathInfo.Foreground = Ui.Green;
		}
		else
		{
			CPathInfo.Text = "Pasta onde fica o DayZ_x64.exe (normalmente ...\\steamapps\\common\\DayZ).";
			CPathInfo.Foreground = Ui.Muted;
		}
	}

	private void SaveCfg_Click(object sender, RoutedEventArgs e)
	{
		string text = CPath.Text.Trim();
		if (text.Length > 0 && !File.Exists(Path.Combine(text, "DayZ_x64.exe")))
		{
			ShowMessage("Pasta do DayZ", "Não achei o DayZ_x64.exe nessa pasta. Confira o caminho.");
			return;
		}
		S.PlayerName = CName.Text.Trim();
		S.DayzPath = text;
		S.LaunchMode = ((((Selector)CMode).SelectedIndex == 1) ? "nobe" : "be");
		S.ExtraParams = CExtra.Text.Trim();
		S.MinimizeOnPlay = CMin.IsChecked == true;
		S.Save();
		CheckPathInfo();
		ShowToast("Configurações salvas.");
	}

	private void SteamName_Click(object sender, RoutedEventArgs e)
	{
		bool ready = SteamMods.Ready;
		if (!SteamMods.Init())
		{
			ShowMessage("Steam", SteamMods.Error);
			return;
		}
		string text = SteamMods.PersonaName();
		if (!ready)
		{
			SteamMods.Shutdown();
		}
		if (text.Length > 0)
		{
			CName.Text = text;
		}
	}

	private void Detect_Click(object sender, RoutedEventArgs e)
	{
		string text = Paths.Detect();
		if (text == null)
		{
			ShowToast("Não achei o DayZ automaticamente. Use Procurar...");
			return;
		}
		CPath.Text = text;
		CheckPathInfo();
	}

	private void Browse_Click(object sender, RoutedEventArgs e)
	{
		OpenFolderDialog openFolderDialog = new OpenFolderDialog
		{
			Title = "Escolha a pasta do DayZ (onde fica o DayZ_x64.exe)"
		};
		if (Directory.Exists(CPath.Text))
		{
			openFolderDialog.InitialDirectory = CPath.Text;
		}
		if (openFolderDialog.ShowDialog(this).GetValueOrDefault())
		{
			CPath.Text = openFolderDialog.FolderName;
			CheckPathInfo();
		}
	}

	private void Uninstall_Click(object sender, RoutedEventArgs e)
	{
		if (MessageBox.Show(this, "Remover o ZalviLio Launcher deste PC?\n\nApaga o launcher, atalhos e configurações.\nOs mods continuam na sua Steam (dá para remover na aba Meus mods antes).", "Desinstalar", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
		{
			return;
		}
		SteamMods.Shutdown();
		string setupUninstaller = Installer.SetupUninstaller;
		if (setupUninstaller != null)
		{
			GameLauncher.RemoveLinks(Paths.DayzDir(), null);
			App.ReleaseSingleInstance();
			try
			{
				Process.Start(new ProcessStartInfo(setupUninstaller, "/SILENT")
				{
					UseShellExecute = true
				});
			}
			catch
			{
			}
			Application.Current.Shutdown();
			return;
		}
		Installer.Uninstall();
		MessageBox.Show(this, "ZalviLio Launcher removido.", "Desinstalar");
		Application.Current.Shutdown();
	}

	private async Task CheckUpdate(bool startup)
	{
		Updater.Info info = await Updater.Check();
		if (info == null)
		{
			return;
		}
		_update = info;
		if (_playCts == null && (startup || Overlay.Visibility != Visibility.Visible))
		{
			await DoUpdate();
			return;
		}
		UpdateText.Text = "Nova versão " + info.Version + " disponível." + (string.IsNullOrWhiteSpace(info.Notes) ? "" : ("  " + info.Notes));
		UpdateBar.Visibility = Visibility.Visible;
	}

	private async Task DoUpdate()
	{
		if (_update == null)
		{
			return;
		}
		ShowProgress("Atualizando o launcher", "Baixando a versão " + _update.Version + "..." + (string.IsNullOrWhiteSpace(_update.Notes) ? "" : ("\n" + _update.Notes)), 0.0, cancel: false);
		try
		{
			await Updater.Apply(_update, delegate(double p)
			{
				base.Dispatcher.Invoke(() => OvBar.Value = p);
			});
		}
		catch (Exception ex)
		{
			ShowMessage("Atualização", "Não consegui atualizar agora: " + ex.Message + "\nO launcher continua funcionando e tenta de novo depois.");
			UpdateText.Text = "Nova versão " + _update.Version + " disponível.";
			UpdateBar.Visibility = Visibility.Visible;
		}
	}

	private async void UpdateNow_Click(object sender, RoutedEventArgs e)
	{
		if (_playCts == null)
		{
			await DoUpdate();
		}
	}

	private async void CheckUpdate_Click(object sender, RoutedEventArgs e)
	{
		Updater.Info info = await Updater.Check();
		if (info == null)
		{
			ShowToast("Você já está na versão mais nova (" + Updater.CurrentText + ").");
		}
		else
		{
			_update = info;
			await DoUpdate();
		}
	}

	private void Site_Click(object sender, RoutedEventArgs e)
	{
		Open("https://launcher.example/");
	}

	private void Discord_Click(object sender, RoutedEventArgs e)
	{
		Open("https://discord.gg/INVITE_CODE");
	}

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "8.0.33.0")]
	public void InitializeComponent()
	{
		if (!_contentLoaded)
		{
			_contentLoaded = true;
			Application.LoadComponent(this, new Uri("/SyteNor;V1.0.3.0;component/mainwindow.xaml", UriKind.Relative));
		}
	}

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "8.0.33.0")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	void IComponentConnector.Connect(int connectionId, object target)
	{
		switch (connectionId)
		{
		case 1:
			TopStats = (TextBlock)target;
			break;
		case 2:
			SteamBadge = (Border)target;
			break;
		case 3:
			SteamDot = (Ellipse)target;
			break;
		case 4:
			SteamText = (TextBlock)target;
			break;
		case 5:
			((Button)target).Click += Site_Click;
			break;
		case 6:
			((Button)target).Click += Discord_Click;
			break;
		case 7:
			UpdateBar = (Border)target;
			break;
		case 8:
			((Button)target).Click += UpdateNow_Click;
			break;
		case 9:
			UpdateText = (TextBlock)target;
			break;
		case 10:
			((Button)target).Click += Reload_Click;
			break;
		case 11:
			TabServers = (RadioButton)target;
			TabServers.Checked += Tab_Checked;
			break;
		case 12:
			CntServers = (Run)target;
			break;
		case 13:
			TabFav = (RadioButton)target;
			TabFav.Checked += Tab_Checked;
			break;
		case 14:
			CntFav = (Run)target;
			break;
		case 15:
			TabRecent = (RadioButton)target;
			TabRecent.Checked += Tab_Checked;
			break;
		case 16:
			TabMods = (RadioButton)target;
			TabMods.Checked += Tab_Checked;
			break;
		case 17:
			TabCfg = (RadioButton)target;
			TabCfg.Checked += Tab_Checked;
			break;
		case 18:
			ServersView = (Grid)target;
			break;
		case 19:
			Search = (TextBox)target;
			Search.TextChanged += Filter_Changed;
			break;
		case 20:
			SearchHint = (TextBlock)target;
			break;
		case 21:
			FFlame = (CheckBox)target;
			FFlame.Checked += Filter_Changed;
			FFlame.Unchecked += Filter_Changed;
			break;
		case 22:
			FPlayers = (CheckBox)target;
			FPlayers.Checked += Filter_Changed;
			FPlayers.Unchecked += Filter_Changed;
			break;
		case 23:
			FNoPass = (CheckBox)target;
			FNoPass.Checked += Filter_Changed;
			FNoPass.Unchecked += Filter_Changed;
			break;
		case 24:
			FPersp = (ComboBox)target;
			FPersp.SelectionChanged += Filter_Changed;
			break;
		case 25:
			FModded = (ComboBox)target;
			FModded.SelectionChanged += Filter_Changed;
			break;
		case 26:
			FMap = (ComboBox)target;
			FMap.SelectionChanged += Filter_Changed;
			break;
		case 27:
			FSort = (ComboBox)target;
			FSort.SelectionChanged += Filter_Changed;
			break;
		case 28:
			ServerGrid = (DataGrid)target;
			ServerGrid.SelectionChanged += Grid_SelectionChanged;
			ServerGrid.MouseDoubleClick += Grid_DoubleClick;
			break;
		case 30:
			EmptyText = (TextBlock)target;
			break;
		case 31:
			NoSel = (TextBlock)target;
			break;
		case 32:
			Details = (Grid)target;
			break;
		case 33:
			DName = (TextBlock)target;
			break;
		case 34:
			DBadges = (WrapPanel)target;
			break;
		case 35:
			DPlayers = (TextBlock)target;
			break;
		case 36:
			DTime = (TextBlock)target;
			break;
		case 37:
			DAddr = (TextBlock)target;
			break;
		case 38:
			DVer = (TextBlock)target;
			break;
		case 39:
			DPing = (TextBlock)target;
			break;
		case 40:
			DModsCount = (TextBlock)target;
			break;
		case 41:
			BtnPlay = (Button)target;
			BtnPlay.Click += Play_Click;
			break;
		case 42:
			BtnFav = (Button)target;
			BtnFav.Click += FavDetail_Click;
			break;
		case 43:
			((Button)target).Click += Copy_Click;
			break;
		case 44:
			BtnLive = (Button)target;
			BtnLive.Click += Live_Click;
			break;
		case 45:
			DModsInfo = (TextBlock)target;
			break;
		case 46:
			DModsTitle = (TextBlock)target;
			break;
		case 47:
			DMods = (ItemsControl)target;
			break;
		case 53:
			DDesc = (TextBlock)target;
			break;
		case 54:
			ModsView = (Border)target;
			break;
		case 55:
			((Button)target).Click += CheckAllMods_Click;
			break;
		case 56:
			((Button)target).Click += OpenWorkshop_Click;
			break;
		case 57:
			((Button)target).Click += RemoveUnused_Click;
			break;
		case 58:
			((Button)target).Click += ReloadMods_Click;
			break;
		case 59:
			MyModsTitle = (TextBlock)target;
			break;
		case 60:
			MyModsInfo = (TextBlock)target;
			break;
		case 61:
			ModSearch = (TextBox)target;
			ModSearch.TextChanged += ModSearch_Changed;
			break;
		case 62:
			ModSearchHint = (TextBlock)target;
			break;
		case 63:
			ModsGrid = (DataGrid)target;
			break;
		case 64:
			((MenuItem)target).Click += Ctx_Workshop;
			break;
		case 65:
			((MenuItem)target).Click += Ctx_Folder;
			break;
		case 66:
			((MenuItem)target).Click += Ctx_Repair;
			break;
		case 67:
			((MenuItem)target).Click += Ctx_Remove;
			break;
		case 72:
			ModsEmpty = (TextBlock)target;
			break;
		case 73:
			CfgView = (ScrollViewer)target;
			break;
		case 74:
			((Button)target).Click += SteamName_Click;
			break;
		case 75:
			CName = (TextBox)target;
			break;
		case 76:
			((Button)target).Click += Detect_Click;
			break;
		case 77:
			((Button)target).Click += Browse_Click;
			break;
		case 78:
			CPath = (TextBox)target;
			break;
		case 79:
			CPathInfo = (TextBlock)target;
			break;
		case 80:
			CMode = (ComboBox)target;
			break;
		case 81:
			CExtra = (TextBox)target;
			break;
		case 82:
			CMin = (CheckBox)target;
			break;
		case 83:
			((Button)target).Click += SaveCfg_Click;
			break;
		case 84:
			((Button)target).Click += CheckUpdate_Click;
			break;
		case 85:
			((Button)target).Click += Uninstall_Click;
			break;
		case 86:
			CVersion = (TextBlock)target;
			break;
		case 87:
			Overlay = (Grid)target;
			break;
		case 88:
			OvTitle = (TextBlock)target;
			break;
		case 89:
			OvText = (TextBlock)target;
			break;
		case 90:
			OvBar = (ProgressBar)target;
			break;
		case 91:
			OvCancel = (Button)target;
			OvCancel.Click += OvCancel_Click;
			break;
		case 92:
			OvOk = (Button)target;
			OvOk.Click += OvOk_Click;
			break;
		case 93:
			Toast = (Border)target;
			break;
		case 94:
			ToastText = (TextBlock)target;
			break;
		default:
			_contentLoaded = true;
			break;
		}
	}

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "8.0.33.0")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	void IStyleConnector.Connect(int connectionId, object target)
	{
		switch (connectionId)
		{
		case 29:
			((Button)target).Click += Star_Click;
			break;
		case 48:
			((Border)target).MouseLeftButtonUp += ModRow_Click;
			break;
		case 49:
			((MenuItem)target).Click += Ctx_Workshop;
			break;
		case 50:
			((MenuItem)target).Click += Ctx_Folder;
			break;
		case 51:
			((MenuItem)target).Click += Ctx_Repair;
			break;
		case 52:
			((MenuItem)target).Click += Ctx_Remove;
			break;
		case 68:
			((Button)target).Click += ModWorkshop_Click;
			break;
		case 69:
			((Button)target).Click += ModFolder_Click;
			break;
		case 70:
			((Button)target).Click += ModRepair_Click;
			break;
		case 71:
			((Button)target).Click += ModRemove_Click;
			break;
		}
	}
}
