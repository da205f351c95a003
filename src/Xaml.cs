// Die graphische Oberfläche des LANVEVEX Launchers als eine Fensterbeschreibung:
// moderner dunkler Schliff, mit Blau akzentuiert.
// Alle Farben stehen als Platzhalter im Text und kommen aus einer Farbtabelle.
using System.Collections.Generic;

namespace Lanvevex.Launcher
{
    internal static class Xaml
    {
        /// <summary>
        /// The window has no system chrome (WindowStyle None) and a transparent background. The
        /// outer Border with CornerRadius 18 therefore forms the visible outline, and the Zu and
        /// Mini buttons in the custom title row replace the system buttons. Brushes used through
        /// StaticResource must stay defined above the styles that use them, or loading fails. Head
        /// is a DynamicResource, so it can be supplied later. VStart, VAc, VNews and VEin share one
        /// grid cell, and all but VStart start Collapsed. BarBox starts Hidden, so it keeps its
        /// space, and Ring starts with no geometry.
        /// </summary>
        private const string Text = @"
<Window xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'
        Title='LANVEVEX Launcher' Width='1000' Height='640' WindowStyle='None' AllowsTransparency='True' Background='Transparent' ResizeMode='CanMinimize'
        WindowStartupLocation='CenterScreen' FontFamily='Segoe UI' FontSize='14' UseLayoutRounding='True' SnapsToDevicePixels='True' Foreground='@INK@'>
  <Window.Resources>
    <SolidColorBrush x:Key='Panel' Color='@PANEL@'/><SolidColorBrush x:Key='Panel2' Color='@PANEL2@'/><SolidColorBrush x:Key='Panel3' Color='@PANEL3@'/>
    <SolidColorBrush x:Key='Line' Color='@LINE@'/><SolidColorBrush x:Key='Ink' Color='@INK@'/><SolidColorBrush x:Key='Muted' Color='@MUTED@'/>
    <SolidColorBrush x:Key='Blue' Color='@BLUE@'/><SolidColorBrush x:Key='Blue2' Color='@BLUE2@'/><SolidColorBrush x:Key='Blue3' Color='@BLUE3@'/>
    <SolidColorBrush x:Key='Ok' Color='@OK@'/><SolidColorBrush x:Key='Warn' Color='@WARN@'/><SolidColorBrush x:Key='Err' Color='@ERR@'/>
    <LinearGradientBrush x:Key='CardBg' StartPoint='0,0' EndPoint='0,1'><GradientStop Color='@PANEL2@' Offset='0'/><GradientStop Color='@PANEL@' Offset='1'/></LinearGradientBrush>
    <LinearGradientBrush x:Key='GoBg' StartPoint='0,0' EndPoint='1,1'><GradientStop Color='@BLUE2@' Offset='0'/><GradientStop Color='@BLUE@' Offset='1'/></LinearGradientBrush>
    <LinearGradientBrush x:Key='NavOn' StartPoint='0,0' EndPoint='1,0'><GradientStop Color='#3D78CF' Offset='0'/><GradientStop Color='#2F66B0' Offset='1'/></LinearGradientBrush>
    <Style x:Key='H1' TargetType='TextBlock'><Setter Property='FontFamily' Value='{DynamicResource Head}'/><Setter Property='FontSize' Value='34'/><Setter Property='Foreground' Value='{StaticResource Ink}'/></Style>
    <Style x:Key='P' TargetType='TextBlock'><Setter Property='Foreground' Value='{StaticResource Muted}'/><Setter Property='TextWrapping' Value='Wrap'/><Setter Property='LineHeight' Value='21'/></Style>
    <Style x:Key='Lbl' TargetType='TextBlock'><Setter Property='Foreground' Value='{StaticResource Muted}'/><Setter Property='FontSize' Value='12'/><Setter Property='FontWeight' Value='Bold'/><Setter Property='Margin' Value='0,0,0,6'/></Style>
    <Style x:Key='Card' TargetType='Border'><Setter Property='Background' Value='{StaticResource CardBg}'/><Setter Property='BorderBrush' Value='{StaticResource Line}'/><Setter Property='BorderThickness' Value='1'/><Setter Property='CornerRadius' Value='16'/><Setter Property='Padding' Value='20,16'/></Style>
    <Style x:Key='Feld' TargetType='Border'><Setter Property='Background' Value='{StaticResource Panel}'/><Setter Property='BorderBrush' Value='{StaticResource Line}'/><Setter Property='BorderThickness' Value='1'/><Setter Property='CornerRadius' Value='12'/><Setter Property='Padding' Value='14,10'/></Style>
    <Style x:Key='Nav' TargetType='RadioButton'>
      <Setter Property='Foreground' Value='@NAVINK@'/><Setter Property='Cursor' Value='Hand'/><Setter Property='Margin' Value='0,0,0,6'/><Setter Property='FocusVisualStyle' Value='{x:Null}'/>
      <Setter Property='Template'><Setter.Value><ControlTemplate TargetType='RadioButton'>
        <Border x:Name='b' CornerRadius='12' Padding='14,10' Background='Transparent'>
          <TextBlock Text='{TemplateBinding Content}' FontFamily='{DynamicResource Head}' FontSize='18' Foreground='{TemplateBinding Foreground}'/>
        </Border>
        <ControlTemplate.Triggers>
          <Trigger Property='IsMouseOver' Value='True'><Setter TargetName='b' Property='Background' Value='{StaticResource Panel3}'/></Trigger>
          <Trigger Property='IsChecked' Value='True'><Setter TargetName='b' Property='Background' Value='{StaticResource NavOn}'/><Setter Property='Foreground' Value='White'/></Trigger>
        </ControlTemplate.Triggers>
      </ControlTemplate></Setter.Value></Setter>
    </Style>
    <Style x:Key='Go' TargetType='Button'>
      <Setter Property='Foreground' Value='White'/><Setter Property='Cursor' Value='Hand'/><Setter Property='FocusVisualStyle' Value='{x:Null}'/>
      <Setter Property='Template'><Setter.Value><ControlTemplate TargetType='Button'>
        <Border x:Name='b' CornerRadius='14' Padding='18,14' Background='{StaticResource GoBg}' BorderBrush='{StaticResource Blue}' BorderThickness='1'>
          <TextBlock Text='{TemplateBinding Content}' FontFamily='{DynamicResource Head}' FontSize='{TemplateBinding FontSize}' HorizontalAlignment='Center' Foreground='White'/>
        </Border>
        <ControlTemplate.Triggers>
          <Trigger Property='IsMouseOver' Value='True'><Setter TargetName='b' Property='Opacity' Value='0.9'/></Trigger>
          <Trigger Property='IsEnabled' Value='False'><Setter TargetName='b' Property='Opacity' Value='0.45'/></Trigger>
        </ControlTemplate.Triggers>
      </ControlTemplate></Setter.Value></Setter>
    </Style>
    <Style x:Key='Btn' TargetType='Button'>
      <Setter Property='Foreground' Value='{StaticResource Ink}'/><Setter Property='Cursor' Value='Hand'/><Setter Property='FontWeight' Value='Bold'/><Setter Property='FocusVisualStyle' Value='{x:Null}'/>
      <Setter Property='Template'><Setter.Value><ControlTemplate TargetType='Button'>
        <Border x:Name='b' CornerRadius='12' Padding='16,9' Background='{StaticResource Panel2}' BorderBrush='{StaticResource Line}' BorderThickness='1'>
          <ContentPresenter HorizontalAlignment='Center' VerticalAlignment='Center'/>
        </Border>
        <ControlTemplate.Triggers>
          <Trigger Property='IsMouseOver' Value='True'><Setter TargetName='b' Property='Background' Value='{StaticResource Panel3}'/></Trigger>
          <Trigger Property='IsEnabled' Value='False'><Setter TargetName='b' Property='Opacity' Value='0.5'/></Trigger>
        </ControlTemplate.Triggers>
      </ControlTemplate></Setter.Value></Setter>
    </Style>
    <Style x:Key='Link' TargetType='Button'>
      <Setter Property='Foreground' Value='{StaticResource Blue3}'/><Setter Property='Cursor' Value='Hand'/><Setter Property='FontWeight' Value='Bold'/><Setter Property='FocusVisualStyle' Value='{x:Null}'/>
      <Setter Property='Template'><Setter.Value><ControlTemplate TargetType='Button'><ContentPresenter/></ControlTemplate></Setter.Value></Setter>
    </Style>
    <Style x:Key='Tb' TargetType='Button'>
      <Setter Property='Foreground' Value='{StaticResource Muted}'/><Setter Property='Width' Value='30'/><Setter Property='Height' Value='26'/><Setter Property='Margin' Value='4,0,0,0'/><Setter Property='FocusVisualStyle' Value='{x:Null}'/>
      <Setter Property='Template'><Setter.Value><ControlTemplate TargetType='Button'>
        <Border x:Name='b' CornerRadius='8' Background='Transparent'><ContentPresenter HorizontalAlignment='Center' VerticalAlignment='Center'/></Border>
        <ControlTemplate.Triggers><Trigger Property='IsMouseOver' Value='True'><Setter TargetName='b' Property='Background' Value='{StaticResource Panel3}'/></Trigger></ControlTemplate.Triggers>
      </ControlTemplate></Setter.Value></Setter>
    </Style>
    <Style x:Key='Sw' TargetType='CheckBox'>
      <Setter Property='Cursor' Value='Hand'/><Setter Property='FocusVisualStyle' Value='{x:Null}'/>
      <Setter Property='Template'><Setter.Value><ControlTemplate TargetType='CheckBox'>
        <Grid Width='42' Height='24' Background='Transparent'>
          <Border x:Name='b' CornerRadius='12' Background='{StaticResource Panel3}'/>
          <Ellipse x:Name='k' Width='18' Height='18' Fill='White' HorizontalAlignment='Left' Margin='3,0,3,0'/>
        </Grid>
        <ControlTemplate.Triggers>
          <Trigger Property='IsChecked' Value='True'><Setter TargetName='b' Property='Background' Value='{StaticResource Blue2}'/><Setter TargetName='k' Property='HorizontalAlignment' Value='Right'/></Trigger>
        </ControlTemplate.Triggers>
      </ControlTemplate></Setter.Value></Setter>
    </Style>
    <Style x:Key='In' TargetType='TextBox'>
      <Setter Property='Foreground' Value='{StaticResource Ink}'/><Setter Property='CaretBrush' Value='{StaticResource Ink}'/><Setter Property='FontSize' Value='14'/><Setter Property='FocusVisualStyle' Value='{x:Null}'/>
      <Setter Property='Template'><Setter.Value><ControlTemplate TargetType='TextBox'>
        <Border x:Name='b' CornerRadius='12' Padding='12,9' Background='{StaticResource Panel}' BorderBrush='{StaticResource Line}' BorderThickness='1'><ScrollViewer x:Name='PART_ContentHost'/></Border>
        <ControlTemplate.Triggers><Trigger Property='IsKeyboardFocused' Value='True'><Setter TargetName='b' Property='BorderBrush' Value='{StaticResource Blue2}'/></Trigger></ControlTemplate.Triggers>
      </ControlTemplate></Setter.Value></Setter>
    </Style>
    <Style x:Key='Zeile' TargetType='DockPanel'><Setter Property='Margin' Value='0,9,0,9'/><Setter Property='LastChildFill' Value='True'/></Style>
  </Window.Resources>
  <Border CornerRadius='18' BorderBrush='{StaticResource Line}' BorderThickness='1'>
    <Border.Background><LinearGradientBrush StartPoint='0,0' EndPoint='1,1'><GradientStop Color='@BG2@' Offset='0'/><GradientStop Color='@BG@' Offset='0.6'/></LinearGradientBrush></Border.Background>
    <Grid>
      <Grid.RowDefinitions><RowDefinition Height='44'/><RowDefinition Height='*'/></Grid.RowDefinitions>
      <Border x:Name='Titel' CornerRadius='17,17,0,0' Background='@TBBG@' BorderBrush='{StaticResource Line}' BorderThickness='0,0,0,1'>
        <DockPanel Margin='16,0,10,0' LastChildFill='False'>
          <Viewbox Width='24' Height='26' DockPanel.Dock='Left' VerticalAlignment='Center'><Canvas Width='26' Height='28'>
            <Path Data='M13 1 24 5v10c0 6-5 10-11 12C7 25 2 21 2 15V5z' Fill='#0B0F15' Stroke='#C4CAD3' StrokeThickness='2'/>
            <Path Data='M7 10h12M8 15h10' Stroke='#C4CAD3' StrokeThickness='2'/></Canvas></Viewbox>
          <TextBlock DockPanel.Dock='Left' Text='LANVEVEX LAUNCHER' FontFamily='{DynamicResource Head}' FontSize='18' Margin='12,0,0,0' VerticalAlignment='Center' Foreground='{StaticResource Ink}'/>
          <Button x:Name='Zu' DockPanel.Dock='Right' Style='{StaticResource Tb}' Content='&#x2715;' ToolTip='Schließen'/>
          <Button x:Name='Mini' DockPanel.Dock='Right' Style='{StaticResource Tb}' Content='&#x2013;' ToolTip='Minimieren'/>
          <ContentControl x:Name='TitelPill' DockPanel.Dock='Right' VerticalAlignment='Center' Margin='0,0,8,0' Focusable='False'/>
        </DockPanel>
      </Border>
      <Grid Grid.Row='1'>
        <Grid.ColumnDefinitions><ColumnDefinition Width='200'/><ColumnDefinition Width='*'/></Grid.ColumnDefinitions>
        <Border CornerRadius='0,0,0,17' Background='@NAVBG@' BorderBrush='{StaticResource Line}' BorderThickness='0,0,1,0'>
          <DockPanel Margin='12,16,12,14'>
            <TextBlock x:Name='Fuss' DockPanel.Dock='Bottom' Foreground='{StaticResource Muted}' FontSize='11' Margin='8,0,0,0' TextWrapping='Wrap'/>
            <StackPanel>
              <RadioButton x:Name='NStart' Style='{StaticResource Nav}' Content='START' IsChecked='True'/>
              <RadioButton x:Name='NAc' Style='{StaticResource Nav}' Content='ANTICHEAT'/>
              <RadioButton x:Name='NNews' Style='{StaticResource Nav}' Content='NEUIGKEITEN'/>
              <RadioButton x:Name='NEin' Style='{StaticResource Nav}' Content='EINSTELLUNGEN'/>
            </StackPanel>
          </DockPanel>
        </Border>
        <Grid Grid.Column='1' Margin='26,20,26,18'>
          <!-- A: Start -->
          <StackPanel x:Name='VStart'>
            <TextBlock x:Name='StartTitel' Style='{StaticResource H1}' Text='BEREIT ZUM START'/>
            <TextBlock x:Name='StartText' Style='{StaticResource P}' Text='Mit einem Klick auf den Server und geschützt durch den AntiCheat.'/>
            <Border x:Name='UpdBox' Style='{StaticResource Card}' Margin='0,12,0,0' Padding='16,10' Visibility='Collapsed'>
              <DockPanel>
                <Button x:Name='UpdBtn' DockPanel.Dock='Right' Style='{StaticResource Go}' FontSize='17' Content='JETZT AKTUALISIEREN' VerticalAlignment='Center'/>
                <ContentControl x:Name='UpdPill' DockPanel.Dock='Left' VerticalAlignment='Center' Margin='0,0,12,0' Focusable='False'/>
                <TextBlock x:Name='UpdText' Style='{StaticResource P}' VerticalAlignment='Center' Margin='0,0,12,0'/>
              </DockPanel>
            </Border>
            <Grid Margin='0,14,0,0'>
              <Grid.ColumnDefinitions><ColumnDefinition Width='1.25*'/><ColumnDefinition Width='16'/><ColumnDefinition Width='*'/></Grid.ColumnDefinitions>
              <Border Style='{StaticResource Card}'>
                <StackPanel>
                  <TextBlock Style='{StaticResource Lbl}' Text='SPIELERNAME'/>
                  <TextBox x:Name='NameBox' Style='{StaticResource In}' MaxLength='20' Margin='0,0,0,12'/>
                  <TextBlock Style='{StaticResource Lbl}' Text='GTA SAN ANDREAS ORDNER'/>
                  <Border Style='{StaticResource Feld}' Margin='0,0,0,6'>
                    <DockPanel><Button x:Name='GtaBtn' DockPanel.Dock='Right' Style='{StaticResource Link}' Content='Ändern' Margin='10,0,0,0'/>
                      <TextBlock x:Name='GtaText' TextTrimming='CharacterEllipsis' Foreground='{StaticResource Ink}'/></DockPanel>
                  </Border>
                  <DockPanel Style='{StaticResource Zeile}'><CheckBox x:Name='AutoBox' DockPanel.Dock='Right' Style='{StaticResource Sw}'/><TextBlock Text='Autoconnect beim Start' Foreground='{StaticResource Ink}'/></DockPanel>
                  <Button x:Name='GoBtn' Style='{StaticResource Go}' FontSize='26' Content='VERBINDEN' Margin='0,4,0,0'/>
                  <Border Height='6' CornerRadius='3' Background='{StaticResource Panel3}' Margin='0,12,0,0' x:Name='BarBox' Visibility='Hidden'>
                    <Border x:Name='Bar' CornerRadius='3' Background='{StaticResource Blue2}' HorizontalAlignment='Left' Width='0'/></Border>
                  <TextBlock x:Name='StatusText' Style='{StaticResource P}' FontSize='12.5' Margin='0,6,0,0' TextTrimming='CharacterEllipsis' TextWrapping='NoWrap'/>
                </StackPanel>
              </Border>
              <StackPanel Grid.Column='2'>
                <Border Style='{StaticResource Card}'>
                  <StackPanel>
                    <TextBlock Style='{StaticResource Lbl}' Text='SERVER'/>
                    <TextBlock x:Name='SrvName' Text='LANVEVEX Roleplay' FontSize='18' FontWeight='Bold' Foreground='{StaticResource Ink}'/>
                    <ContentControl x:Name='SrvPill' HorizontalAlignment='Left' Margin='0,8,0,8' Focusable='False'/>
                    <TextBlock x:Name='SrvText' Style='{StaticResource P}'/>
                  </StackPanel>
                </Border>
                <Border Style='{StaticResource Card}' Margin='0,16,0,0'>
                  <StackPanel>
                    <TextBlock Style='{StaticResource Lbl}' Text='ANTICHEAT'/>
                    <ContentControl x:Name='AcPill' HorizontalAlignment='Left' Focusable='False'/>
                    <TextBlock x:Name='AcText' Style='{StaticResource P}' Margin='0,8,0,0'/>
                  </StackPanel>
                </Border>
              </StackPanel>
            </Grid>
          </StackPanel>
          <!-- B: AntiCheat -->
          <StackPanel x:Name='VAc' Visibility='Collapsed'>
            <TextBlock Style='{StaticResource H1}' Text='ANTICHEAT'/>
            <TextBlock Style='{StaticResource P}' Text='Fairness für alle: Wir prüfen vor dem Start, was in deinem GTA-Ordner liegt.'/>
            <Grid Margin='0,14,0,0'>
              <Grid.ColumnDefinitions><ColumnDefinition Width='1.25*'/><ColumnDefinition Width='16'/><ColumnDefinition Width='*'/></Grid.ColumnDefinitions>
              <Border Style='{StaticResource Card}'>
                <StackPanel>
                  <Grid Width='150' Height='150' HorizontalAlignment='Center'>
                    <Ellipse Stroke='{StaticResource Panel3}' StrokeThickness='16'/>
                    <Path x:Name='Ring' Stroke='{StaticResource Ok}' StrokeThickness='16'/>
                    <StackPanel VerticalAlignment='Center' HorizontalAlignment='Center'>
                      <TextBlock x:Name='RingPct' Text='0&#160;%' FontFamily='{DynamicResource Head}' FontSize='40' HorizontalAlignment='Center' Foreground='{StaticResource Ink}'/>
                    </StackPanel>
                  </Grid>
                  <TextBlock x:Name='RingText' Style='{StaticResource P}' HorizontalAlignment='Center' TextAlignment='Center' Margin='0,8,0,0' TextTrimming='CharacterEllipsis' TextWrapping='NoWrap'/>
                  <ContentControl x:Name='AcSum' HorizontalAlignment='Center' Margin='0,8,0,0' Focusable='False'/>
                  <Button x:Name='ScanBtn' Style='{StaticResource Btn}' Content='Erneut prüfen' HorizontalAlignment='Center' Margin='0,10,0,0'/>
                </StackPanel>
              </Border>
              <Border Grid.Column='2' Style='{StaticResource Card}'>
                <StackPanel>
                  <TextBlock Style='{StaticResource Lbl}' Text='PRÜFPUNKTE'/>
                  <Border Style='{StaticResource Feld}' Margin='0,0,0,10'><DockPanel><ContentControl x:Name='P1' DockPanel.Dock='Right' Focusable='False'/><TextBlock Text='GTA-Dateien' FontWeight='Bold' Foreground='{StaticResource Ink}' VerticalAlignment='Center'/></DockPanel></Border>
                  <Border Style='{StaticResource Feld}' Margin='0,0,0,10'><DockPanel><ContentControl x:Name='P2' DockPanel.Dock='Right' Focusable='False'/><TextBlock Text='Module (DLL)' FontWeight='Bold' Foreground='{StaticResource Ink}' VerticalAlignment='Center'/></DockPanel></Border>
                  <Border Style='{StaticResource Feld}' Margin='0,0,0,10'><DockPanel><ContentControl x:Name='P3' DockPanel.Dock='Right' Focusable='False'/><TextBlock Text='Verbotene Mods' FontWeight='Bold' Foreground='{StaticResource Ink}' VerticalAlignment='Center'/></DockPanel></Border>
                  <Border Style='{StaticResource Feld}'><DockPanel><ContentControl x:Name='P4' DockPanel.Dock='Right' Focusable='False'/><TextBlock Text='Manipulation' FontWeight='Bold' Foreground='{StaticResource Ink}' VerticalAlignment='Center'/></DockPanel></Border>
                </StackPanel>
              </Border>
            </Grid>
            <Border Style='{StaticResource Card}' Margin='0,14,0,0' Padding='20,12'>
              <StackPanel>
                <TextBlock x:Name='FundLbl' Style='{StaticResource Lbl}' Text='TRANSPARENZ'/>
                <TextBlock x:Name='TransText' Style='{StaticResource P}' Text='Der AntiCheat prüft die Dateien und Module in deinem GTA-Verzeichnis und die Module des laufenden Spiels. Außerdem liest er die Namen laufender Programme und vergleicht sie mit bekannten Cheat-Programmen. Dem LANVEVEX-Server meldet er deinen Spielernamen, die Launcher-Version und das Prüfergebnis. Persönliche Dokumente, Bilder oder Passwörter werden nicht gelesen.'/>
                <ScrollViewer x:Name='FundScroll' MaxHeight='92' VerticalScrollBarVisibility='Auto' Visibility='Collapsed'><StackPanel x:Name='FundListe'/></ScrollViewer>
              </StackPanel>
            </Border>
          </StackPanel>
          <!-- C: Neuigkeiten -->
          <StackPanel x:Name='VNews' Visibility='Collapsed'>
            <TextBlock Style='{StaticResource H1}' Text='NEUIGKEITEN'/>
            <TextBlock Style='{StaticResource P}' Text='Alles Wichtige aus Forum und Community, direkt im Launcher.'/>
            <Border Style='{StaticResource Card}' Margin='0,14,0,0'>
              <StackPanel>
                <TextBlock Style='{StaticResource Lbl}' Text='AUS DEM FORUM'/>
                <StackPanel x:Name='NewsListe'/>
              </StackPanel>
            </Border>
            <StackPanel Orientation='Horizontal' Margin='0,14,0,0'>
              <Button x:Name='ForumBtn' Style='{StaticResource Btn}' Content='Forum öffnen'/>
              <Button x:Name='CpBtn' Style='{StaticResource Btn}' Content='Control Panel öffnen' Margin='10,0,0,0'/>
              <Button x:Name='NewsBtn' Style='{StaticResource Btn}' Content='Neu laden' Margin='10,0,0,0'/>
            </StackPanel>
          </StackPanel>
          <!-- D: Einstellungen -->
          <StackPanel x:Name='VEin' Visibility='Collapsed'>
            <TextBlock Style='{StaticResource H1}' Text='EINSTELLUNGEN'/>
            <TextBlock Style='{StaticResource P}' Text='So startet und aktualisiert sich dein Launcher.'/>
            <Border Style='{StaticResource Card}' Margin='0,14,0,0' Padding='20,8'>
              <StackPanel>
                <DockPanel Style='{StaticResource Zeile}'><CheckBox x:Name='EAuto' DockPanel.Dock='Right' Style='{StaticResource Sw}'/><TextBlock Text='Autoconnect' Foreground='{StaticResource Ink}'/></DockPanel>
                <Border Height='1' Background='{StaticResource Line}'/>
                <DockPanel Style='{StaticResource Zeile}'><CheckBox x:Name='EStart' DockPanel.Dock='Right' Style='{StaticResource Sw}'/><TextBlock Text='Beim Windows-Start öffnen' Foreground='{StaticResource Ink}'/></DockPanel>
                <Border Height='1' Background='{StaticResource Line}'/>
                <DockPanel Style='{StaticResource Zeile}'><CheckBox x:Name='EUpd' DockPanel.Dock='Right' Style='{StaticResource Sw}'/><TextBlock Text='Automatisch aktualisieren' Foreground='{StaticResource Ink}'/></DockPanel>
                <Border Height='1' Background='{StaticResource Line}'/>
                <DockPanel Style='{StaticResource Zeile}'><CheckBox x:Name='EDunkel' DockPanel.Dock='Right' Style='{StaticResource Sw}'/><TextBlock Text='Dunkles Design' Foreground='{StaticResource Ink}'/></DockPanel>
              </StackPanel>
            </Border>
            <Grid Margin='0,14,0,0'>
              <Grid.ColumnDefinitions><ColumnDefinition Width='*'/><ColumnDefinition Width='12'/><ColumnDefinition Width='*'/><ColumnDefinition Width='12'/><ColumnDefinition Width='*'/></Grid.ColumnDefinitions>
              <Border Style='{StaticResource Card}'><StackPanel><TextBlock Style='{StaticResource Lbl}' Text='VERSION'/><TextBlock x:Name='EVersion' FontWeight='Bold' Foreground='{StaticResource Ink}'/></StackPanel></Border>
              <Border Grid.Column='2' Style='{StaticResource Card}'><StackPanel><TextBlock Style='{StaticResource Lbl}' Text='SPRACHE'/><TextBlock Text='Deutsch' FontWeight='Bold' Foreground='{StaticResource Ink}'/></StackPanel></Border>
              <Border Grid.Column='4' Style='{StaticResource Card}'><StackPanel><TextBlock Style='{StaticResource Lbl}' Text='ANTICHEAT-REGELN'/><TextBlock x:Name='ERegeln' FontWeight='Bold' Foreground='{StaticResource Ink}' TextTrimming='CharacterEllipsis'/></StackPanel></Border>
            </Grid>
            <StackPanel Orientation='Horizontal' Margin='0,14,0,0'>
              <Button x:Name='SuchBtn' Style='{StaticResource Btn}' Content='Nach Updates suchen'/>
              <Button x:Name='ReparBtn' Style='{StaticResource Btn}' Content='Spieldateien prüfen' Margin='10,0,0,0'/>
              <Button x:Name='LogBtn' Style='{StaticResource Btn}' Content='Protokoll öffnen' Margin='10,0,0,0'/>
            </StackPanel>
            <TextBlock x:Name='EinText' Style='{StaticResource P}' FontSize='12.5' Margin='0,10,0,0'/>
          </StackPanel>
        </Grid>
      </Grid>
    </Grid>
  </Border>
</Window>";

        // Die Farbtabellen: Dunkel für das dunkle Design, Hell für die helle Variante.
        public static readonly Dictionary<string, string> Dunkel = new Dictionary<string, string>
        {
            { "BG",      "#0A0F16" },
            { "BG2",     "#101A2A" },
            { "PANEL",   "#141B25" },
            { "PANEL2",  "#1A2330" },
            { "PANEL3",  "#222D3D" },
            { "LINE",    "#2A3547" },
            { "INK",     "#E8EDF5" },
            { "MUTED",   "#9DB0C7" },
            { "BLUE",    "#2F66B0" },
            { "BLUE2",   "#4A8BE0" },
            { "BLUE3",   "#8FC0FF" },
            { "OK",      "#58C877" },
            { "WARN",    "#FFB84D" },
            { "ERR",     "#FF6B6B" },
            { "NAVBG",   "#2E000000" },
            { "TBBG",    "#0AFFFFFF" },
            { "NAVINK",  "#CFDBEA" }
        };

        /// <summary>
        /// Hell has the same 17 keys as Dunkel. Every key names a placeholder used in the markup,
        /// and every placeholder has a key, so either table replaces every token. Eight-digit
        /// values such as NAVBG and TBBG are ARGB with a leading alpha byte, which makes the side
        /// panel and title bar translucent over the window gradient. Colours written straight into
        /// the markup, such as the NavOn gradient, the title icon and the White button text, stay
        /// the same under both tables. readonly fixes only the field reference: entries can still
        /// be changed, and a change would affect every later Fenster call.
        /// </summary>
        public static readonly Dictionary<string, string> Hell = new Dictionary<string, string>
        {
            { "BG",      "#EEF2F7" },
            { "BG2",     "#F7F9FC" },
            { "PANEL",   "#FFFFFF" },
            { "PANEL2",  "#F6F8FB" },
            { "PANEL3",  "#DFE6EF" },
            { "LINE",    "#CFD8E3" },
            { "INK",     "#152033" },
            { "MUTED",   "#55657A" },
            { "BLUE",    "#2F66B0" },
            { "BLUE2",   "#3D78CF" },
            { "BLUE3",   "#2F66B0" },
            { "OK",      "#1F9D4D" },
            { "WARN",    "#B86E00" },
            { "ERR",     "#C62828" },
            { "NAVBG",   "#0F000000" },
            { "TBBG",    "#99FFFFFF" },
            { "NAVINK",  "#33445A" }
        };

        // Ersetzt alle Platzhalter `@NAME@` im Text durch die Farben der Tabelle.
        // Fehlt ein Schlüssel, bleibt der Platzhalter stehen.
        public static string Fenster(Dictionary<string, string> farben)
        {
            // Strings are immutable, so each Replace returns a new string and Text itself is never
            // altered. Calling Fenster again with the other table starts from the untouched
            // template.
            string x = Text;
            // The order of enumeration does not matter. Each token is closed by @ on both sides,
            // so @BG@ cannot match inside @BG2@ and @PANEL@ cannot match inside @PANEL2@. The
            // values start with # and contain no @, so no replacement can create a new token. A
            // null table throws when the foreach starts, and an empty table returns the template
            // unchanged.
            foreach (KeyValuePair<string, string> p in farben)
            {
                // Replace swaps every occurrence and compares ordinally, so case matters: a key
                // "ink" would leave @INK@ in place. For example, with Dunkel the key BLUE2 builds
                // "@BLUE2@", and both of its uses, the Blue2 brush and the start of the GoBg
                // gradient, become #4A8BE0 in one call. An empty key builds "@@", which the markup
                // does not contain, so it has no effect.
                x = x.Replace("@" + p.Key + "@", p.Value);
            }
            // Any token left unreplaced sits inside a Color or Background attribute, where text
            // like @FOO@ cannot be parsed as a colour. The result therefore loads only when the
            // table covers all 17 tokens.
            return x;
        }
    }
}
