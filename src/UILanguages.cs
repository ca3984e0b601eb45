/*
 * Builds one string table for each supported interface language at type initialization, and then
 * answers lookups from those tables. The static constructor first creates an empty, case-sensitive
 * Hashtable for every language code. It then fills them through Add (eleven values, every language
 * but Polish), TriggerText (twelve values) and MouseText (three distinct texts). The Polish values
 * for Add's keys are inserted and cross-checked against English in a separate step, so the order
 * of the fill calls matters. After that, the members only look values up, each falling back to
 * English for an unknown language.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace JallaRex {
    /// <summary>
    /// All state lives in static fields that the static constructor fills exactly once, before the
    /// first member is used. Any exception thrown during that fill escapes the constructor: a wrong
    /// value count, a blank eleven-language text, a duplicate key, or a Polish text that is missing
    /// or extra. The runtime then reports a TypeInitializationException on first use, and every
    /// later access to the class fails the same way. One broken translation entry therefore
    /// disables the whole class, not just one string.
    /// </summary>
    public static class UILanguages {
        /// <summary>
        /// The position in this array is the language index used throughout. Code, NativeName and
        /// Text take it, and the i-th value passed to Add or TriggerText lands in the table of
        /// codes[i]. Index 1 is the English fallback, and indices 0 and 10 are returned directly by
        /// FromDisplayCulture and IndexOf. Polish must stay last because Add writes only the first
        /// codes.Length − 1 entries. Inserting or reordering a code shifts every translation call,
        /// and adding one makes every existing Add and TriggerText call fail its count check.
        /// </summary>
        static readonly string[] codes = {
            "zh", "en", "de", "fr", "it", "es", "ja", "ko", "pt", "nl", "zh-Hant", "pl"
        };
        /// <summary>
        /// Native display names, parallel to codes. NativeName reads this array with an index
        /// checked only against codes.Length. Both arrays must therefore keep the same length and
        /// order, or a language will show its neighbour's name, or the read will run past the end.
        /// </summary>
        static readonly string[] names = {
            "简体中文", "English", "Deutsch", "Français", "Italiano", "Español",
            "日本語", "한국어", "Português", "Nederlands", "繁體中文", "Polski"
        };
        /// <summary>
        /// Maps each language code to its string table. The outer comparer ignores case, so
        /// "ZH-HANT" and "zh-Hant" reach the same table. Each inner Hashtable uses an ordinal
        /// comparer, so text keys must match exactly, case included: "Status.Ready" finds nothing.
        /// readonly fixes only the reference. The tables are filled by the static constructor and
        /// shared by every caller, which is why GetPackage hands out copies.
        /// </summary>
        static readonly Dictionary<string, Hashtable> packages =
            new Dictionary<string, Hashtable>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Registers the step-calculator texts, all through TriggerText. Each call therefore
        /// carries twelve values in codes order with Polish last, and no separate Polish step is
        /// needed. The ranges, limits and formulas quoted in these help and error texts exist only
        /// as display strings here. Nothing in this class ties them to the numbers a calculation
        /// uses, so a changed limit has to be edited by hand in all twelve versions of each
        /// affected text.
        /// </summary>
        static void AddCalculatorTranslations() {
            TriggerText("menu.tools", "工具", "Tools", "Werkzeuge", "Outils", "Strumenti", "Herramientas",
                "ツール", "도구", "Ferramentas", "Hulpmiddelen", "工具", "Narzędzia");
            TriggerText("calc.title", "步长计算", "Step size calculator", "Schrittweitenrechner", "Calcul du pas",
                "Calcolo del passo", "Cálculo del paso", "ステップ幅の計算", "스텝 간격 계산",
                "Cálculo do passo", "Stapgrootte berekenen", "步長計算", "Kalkulator długości kroku");
            TriggerText("calc.macro", "微距镜头计算", "Macro lens calculation", "Berechnung für Makroobjektive",
                "Calcul pour objectif macro", "Calcolo per obiettivo macro", "Cálculo para objetivo macro",
                "マクロレンズの計算", "매크로 렌즈 계산", "Cálculo para objetiva macro",
                "Berekening voor macrolens", "微距鏡頭計算", "Obliczenia dla obiektywu makro");
            TriggerText("calc.micro", "显微物镜计算", "Microscope objective calculation", "Berechnung für Mikroskopobjektive",
                "Calcul pour objectif de microscope", "Calcolo per obiettivo da microscopio", "Cálculo para objetivo de microscopio",
                "顕微鏡対物レンズの計算", "현미경 대물렌즈 계산", "Cálculo para objetiva de microscópio",
                "Berekening voor microscoopobjectief", "顯微物鏡計算", "Obliczenia dla obiektywu mikroskopowego");
            TriggerText("calc.fullFrame", "全画幅", "Full frame", "Vollformat", "Plein format", "Pieno formato", "Formato completo",
                "フルサイズ", "풀프레임", "Formato completo", "Volformaat", "全片幅", "Pełna klatka");
            TriggerText("calc.byWidth", "按宽度计算倍率", "Calculate from widths", "Aus Sensor- und Motivbreite",
                "Calculer à partir des largeurs", "Calcola dalle larghezze", "Calcular a partir de las anchuras",
                "幅から倍率を計算", "너비로 배율 계산", "Calcular a partir das larguras",
                "Uit sensor- en onderwerpbreedte", "依寬度計算倍率", "Oblicz na podstawie szerokości");
            TriggerText("calc.direct", "直接选择倍率", "Select magnification", "Vergrößerung auswählen", "Choisir le grandissement",
                "Seleziona ingrandimento", "Elegir aumento", "倍率を直接選択", "배율 직접 선택", "Selecionar ampliação",
                "Vergroting kiezen", "直接選擇倍率", "Wybierz powiększenie");
            TriggerText("calc.format", "画幅 / 弥散圆（CoC）", "Sensor format / CoC", "Sensorformat / Zerstreuungskreis",
                "Format du capteur / CoC", "Formato sensore / CoC", "Formato del sensor / CoC",
                "センサーサイズ / CoC", "센서 규격 / CoC", "Formato do sensor / CoC",
                "Sensorformaat / CoC", "片幅 / 彌散圓（CoC）", "Format matrycy / CoC");
            TriggerText("calc.method", "倍率计算方式", "Magnification method", "Vergrößerung bestimmen",
                "Méthode de grandissement", "Metodo di ingrandimento", "Método de aumento",
                "倍率の指定方法", "배율 지정 방법", "Método de ampliação", "Methode voor vergroting",
                "倍率計算方式", "Sposób wyznaczania powiększenia");
            TriggerText("calc.sensor", "传感器宽度（mm）", "Sensor width (mm)", "Sensorbreite (mm)", "Largeur du capteur (mm)",
                "Larghezza sensore (mm)", "Anchura del sensor (mm)", "センサーの幅（mm）", "센서 너비 (mm)",
                "Largura do sensor (mm)", "Sensorbreedte (mm)", "感光元件寬度（mm）", "Szerokość matrycy (mm)");
            TriggerText("calc.target", "目标宽度（mm）", "Subject width (mm)", "Motivbreite (mm)", "Largeur du sujet (mm)",
                "Larghezza soggetto (mm)", "Anchura del sujeto (mm)", "被写体の幅（mm）", "피사체 너비 (mm)",
                "Largura do motivo (mm)", "Onderwerpbreedte (mm)", "目標寬度（mm）", "Szerokość obiektu (mm)");
            TriggerText("calc.magnification", "倍率", "Magnification", "Vergrößerung", "Grandissement",
                "Ingrandimento", "Aumento", "倍率", "배율", "Ampliação", "Vergroting", "倍率", "Powiększenie");
            TriggerText("calc.aperture", "镜头光圈", "Lens aperture", "Objektivblende", "Ouverture de l’objectif",
                "Diaframma obiettivo", "Apertura del objetivo", "レンズの絞り値", "렌즈 조리개",
                "Abertura da objetiva", "Lensdiafragma", "鏡頭光圈", "Przysłona obiektywu");
            // Decimal separators differ between languages inside the same range. The Simplified
            // Chinese, English, Japanese, Korean and Traditional Chinese values write 0.01 and
            // 1.49 with points, and the others use commas. Japanese and Korean also use their own
            // range sign. Keep each language's own convention when editing a range.
            TriggerText("calc.na", "数值孔径 NA（0.01–1.49）", "Numerical aperture NA (0.01–1.49)", "Numerische Apertur NA (0,01–1,49)",
                "Ouverture numérique NA (0,01–1,49)", "Apertura numerica NA (0,01–1,49)", "Apertura numérica NA (0,01–1,49)",
                "開口数 NA（0.01～1.49）", "개구수 NA (0.01~1.49)", "Abertura numérica NA (0,01–1,49)",
                "Numerieke apertuur NA (0,01–1,49)", "數值孔徑 NA（0.01–1.49）", "Apertura numeryczna NA (0,01–1,49)");
            TriggerText("calc.objective", "物镜倍率", "Objective magnification", "Objektivvergrößerung", "Grandissement de l’objectif",
                "Ingrandimento dell’obiettivo", "Aumento del objetivo", "対物レンズの倍率", "대물렌즈 배율",
                "Ampliação da objetiva", "Objectiefvergroting", "物鏡倍率", "Powiększenie obiektywu");
            TriggerText("calc.overlap", "重叠率", "Overlap", "Überlappung", "Recouvrement", "Sovrapposizione", "Solapamiento",
                "重なり率", "겹침 비율", "Sobreposição", "Overlap", "重疊率", "Nakładanie");
            TriggerText("calc.depth", "景深", "Depth of field", "Schärfentiefe", "Profondeur de champ",
                "Profondità di campo", "Profundidad de campo", "被写界深度", "피사계 심도",
                "Profundidade de campo", "Scherptediepte", "景深", "Głębia ostrości");
            TriggerText("calc.effective", "有效光圈", "Effective aperture", "Effektive Blende", "Ouverture effective",
                "Diaframma effettivo", "Apertura efectiva", "実効絞り値", "유효 조리개",
                "Abertura efetiva", "Effectief diafragma", "有效光圈", "Efektywna przysłona");
            TriggerText("calc.step", "建议步长", "Recommended step", "Empfohlene Schrittweite", "Pas recommandé",
                "Passo consigliato", "Paso recomendado", "推奨ステップ幅", "권장 스텝 간격",
                "Passo recomendado", "Aanbevolen stapgrootte", "建議步長", "Zalecana długość kroku");
            TriggerText("calc.actual", "实际步长", "Actual step", "Tatsächliche Schrittweite", "Pas réel", "Passo effettivo",
                "Paso real", "実際のステップ幅", "실제 스텝 간격", "Passo real", "Werkelijke stapgrootte",
                "實際步長", "Rzeczywista długość kroku");
            // All twelve help texts state the same 0.1–100 mm width range. Unlike Add, TriggerText
            // does not reject blank values. An accidentally empty string in a long entry like this
            // one would be stored without error, and Text would later return it as an empty
            // string.
            TriggerText("calc.macroHelp", "目标宽度是照片横向覆盖的实际宽度。传感器宽度和目标宽度范围均为 0.1–100 mm；也可直接选择倍率。切换画幅会填入默认传感器宽度，可手动修改。",
                "Subject width is the real width covered by the photograph. Both widths accept 0.1–100 mm; you can also select magnification directly. Changing sensor format fills in a default sensor width, which you can edit.",
                "Die Motivbreite ist die reale Breite des Bildausschnitts. Beide Breiten: 0,1–100 mm. Alternativ die Vergrößerung direkt wählen. Ein Formatwechsel trägt die übliche Sensorbreite ein; sie bleibt bearbeitbar.",
                "La largeur du sujet est la largeur réelle couverte par la photo. Les deux largeurs acceptent 0,1–100 mm ; le grandissement peut aussi être choisi directement. Le format renseigne une largeur de capteur modifiable.",
                "La larghezza del soggetto è la larghezza reale inquadrata. Entrambe le larghezze: 0,1–100 mm. Puoi anche scegliere direttamente l’ingrandimento. Cambiare formato imposta una larghezza sensore modificabile.",
                "La anchura del sujeto es la anchura real que abarca la foto. Ambas anchuras admiten 0,1–100 mm; también puede elegir el aumento. Cambiar el formato introduce una anchura de sensor que puede editar.",
                "被写体の幅は写真に写る実際の横幅です。両方の幅は0.1～100 mmで入力でき、倍率の直接選択も可能です。サイズ変更時に入力されるセンサーの幅は編集できます。",
                "피사체 너비는 사진에 담기는 실제 가로 너비입니다. 두 너비 모두 0.1~100 mm이며 배율을 직접 선택할 수도 있습니다. 센서 규격을 바꾸면 기본 너비가 입력되며 수정할 수 있습니다.",
                "A largura do motivo é a largura real abrangida pela fotografia. Ambas as larguras aceitam 0,1–100 mm; também pode selecionar a ampliação. Mudar o formato preenche uma largura de sensor que pode editar.",
                "De onderwerpbreedte is de werkelijke breedte in de foto. Beide breedtes: 0,1–100 mm. U kunt de vergroting ook direct kiezen. Een ander sensorformaat vult de gebruikelijke sensorbreedte in; deze blijft bewerkbaar.",
                "目標寬度是照片橫向涵蓋的實際寬度。感光元件寬度和目標寬度範圍均為 0.1–100 mm；也可直接選擇倍率。切換片幅會填入預設寬度，可手動修改。",
                "Szerokość obiektu to rzeczywista szerokość obszaru zdjęcia. Obie szerokości: 0,1–100 mm. Można też wybrać powiększenie bezpośrednio. Zmiana formatu wstawia typową szerokość matrycy, którą można edytować.");
            // By the formula this text spells out, an objective with NA 0.5 gives 0.55 / 0.25 =
            // 2.2 µm of depth of field. With an overlap of 0.3, the recommended step is 2.2 × (1 −
            // 0.3) = 1.54 µm. The formula exists here only as text; nothing ties it to a
            // calculation, so all twelve versions must be edited together.
            TriggerText("calc.microHelp", "NA 为物镜上标注的数值孔径，倍率用于计算有效光圈。景深按 0.55 / NA²（µm）计算，建议步长再乘以（1 − 重叠率）。",
                "NA is the numerical aperture marked on the objective. Magnification determines the effective aperture. Depth of field = 0.55 / NA² (µm); recommended step = depth of field × (1 − overlap).",
                "NA ist die am Objektiv angegebene numerische Apertur. Die Vergrößerung bestimmt die effektive Blende. Schärfentiefe = 0,55 / NA² (µm); Schrittweite = Schärfentiefe × (1 − Überlappung).",
                "NA est l’ouverture numérique inscrite sur l’objectif. Le grandissement détermine l’ouverture effective. Profondeur de champ = 0,55 / NA² (µm) ; pas = profondeur × (1 − recouvrement).",
                "NA è l’apertura numerica indicata sull’obiettivo. L’ingrandimento determina il diaframma effettivo. Profondità di campo = 0,55 / NA² (µm); passo = profondità × (1 − sovrapposizione).",
                "NA es la apertura numérica indicada en el objetivo. El aumento determina la apertura efectiva. Profundidad de campo = 0,55 / NA² (µm); paso = profundidad × (1 − solapamiento).",
                "NAは対物レンズに記載された開口数です。倍率は実効絞り値の計算に使います。被写界深度 = 0.55 / NA²（µm）、推奨幅 = 被写界深度 ×（1 − 重なり率）です。",
                "NA는 대물렌즈에 표시된 개구수입니다. 배율은 유효 조리개 계산에 사용합니다. 피사계 심도 = 0.55 / NA² (µm), 권장 간격 = 심도 × (1 − 겹침 비율)입니다.",
                "NA é a abertura numérica indicada na objetiva. A ampliação determina a abertura efetiva. Profundidade de campo = 0,55 / NA² (µm); passo = profundidade × (1 − sobreposição).",
                "NA is de numerieke apertuur op het objectief. De vergroting bepaalt het effectieve diafragma. Scherptediepte = 0,55 / NA² (µm); stapgrootte = scherptediepte × (1 − overlap).",
                "NA 為物鏡上標示的數值孔徑，倍率用於計算有效光圈。景深依 0.55 / NA²（µm）計算，建議步長再乘以（1 − 重疊率）。",
                "NA to apertura numeryczna oznaczona na obiektywie. Powiększenie określa efektywną przysłonę. Głębia ostrości = 0,55 / NA² (µm); krok = głębia × (1 − nakładanie).");
            // The 100 µm switch point and the 0.3 µm minimum stated here recur in calc.outOfRange
            // and, for the minimum, in the error.step texts. The slow and fast unit names in
            // parentheses echo the unit.slow and unit.fast labels of each language. Changing one
            // of these limits or labels means editing all of those keys in every language so the
            // texts keep agreeing.
            TriggerText("calc.applyNote", "小于 100 µm 使用微米（慢）档，其余使用毫米（快）档。最小可应用步长为 0.3 µm；实际步长受导轨精度限制。",
                "Steps below 100 µm use µm (slow); larger steps use mm (fast). The minimum applicable step is 0.3 µm. Actual steps depend on rail resolution.",
                "Unter 100 µm wird µm (langsam) verwendet, sonst mm (schnell). Kleinste übernehmbare Schrittweite: 0,3 µm. Die tatsächliche Schrittweite hängt von der Schienenauflösung ab.",
                "En dessous de 100 µm : µm (lent), sinon mm (rapide). Le pas minimal applicable est de 0,3 µm. Le pas réel dépend de la résolution du rail.",
                "Sotto 100 µm si usa µm (lento), altrimenti mm (veloce). Il passo minimo applicabile è 0,3 µm. Il passo effettivo dipende dalla risoluzione della slitta.",
                "Por debajo de 100 µm se usa µm (lento); en los demás casos, mm (rápido). El paso mínimo aplicable es 0,3 µm. El paso real depende de la resolución del carril.",
                "100 µm未満はµm（低速）、それ以外はmm（高速）を使います。適用できる最小幅は0.3 µmです。実際の幅はレールの分解能によって決まります。",
                "100 µm 미만은 µm(저속), 그 이상은 mm(고속)를 사용합니다. 적용 가능한 최소 간격은 0.3 µm입니다. 실제 간격은 레일의 분해능에 따라 달라집니다.",
                "Abaixo de 100 µm usa-se µm (lento); nos restantes casos, mm (rápido). O passo mínimo aplicável é 0,3 µm. O passo real depende da resolução do trilho.",
                "Onder 100 µm wordt µm (langzaam) gebruikt, anders mm (snel). De kleinste toepasbare stap is 0,3 µm. De werkelijke stap hangt af van de railresolutie.",
                "小於 100 µm 使用微米（慢）檔，其餘使用毫米（快）檔。最小可套用步長為 0.3 µm；實際步長受導軌精度限制。",
                "Poniżej 100 µm używane są µm (wolno), w pozostałych przypadkach mm (szybko). Minimalny krok do zastosowania to 0,3 µm. Rzeczywisty krok zależy od rozdzielczości szyny.");
            // Identical wording in several languages, such as the Spanish and Portuguese values
            // here, is fine because every language keeps its own table. A value must still be
            // supplied at every position, or TriggerText's count check fails.
            TriggerText("calc.calculate", "计算", "Calculate", "Berechnen", "Calculer", "Calcola", "Calcular", "計算", "계산", "Calcular", "Berekenen", "計算", "Oblicz");
            TriggerText("calc.apply", "应用到步长", "Apply to step", "Schrittweite übernehmen", "Appliquer au pas", "Applica al passo",
                "Aplicar al paso", "ステップ幅に適用", "스텝 간격에 적용", "Aplicar ao passo", "Stapgrootte toepassen", "套用至步長", "Zastosuj krok");
            TriggerText("calc.reset", "恢复默认", "Reset", "Zurücksetzen", "Réinitialiser", "Ripristina", "Restablecer",
                "既定値に戻す", "기본값 복원", "Repor", "Herstellen", "還原預設", "Przywróć domyślne");
            TriggerText("calc.close", "关闭", "Close", "Schließen", "Fermer", "Chiudi", "Cerrar", "閉じる", "닫기", "Fechar", "Sluiten", "關閉", "Zamknij");
            TriggerText("calc.cannotApply", "当前无法更改步长，请结束运行或起终点标记后再试。",
                "Step size cannot be changed now. Finish the run or start/end marking first.",
                "Die Schrittweite kann jetzt nicht geändert werden. Zuerst den Lauf oder die Start-/Endpunktmarkierung beenden.",
                "Le pas ne peut pas être modifié. Terminez d’abord la séquence ou le repérage début/fin.",
                "Il passo non può essere modificato ora. Termina la sequenza o la definizione dei punti iniziale e finale.",
                "Ahora no se puede cambiar el paso. Termine la secuencia o la definición de inicio y fin.",
                "現在ステップ幅を変更できません。実行または始点・終点の設定を先に完了してください。",
                "지금은 스텝 간격을 바꿀 수 없습니다. 실행 또는 시작점·끝점 설정을 먼저 완료하세요.",
                "Não é possível alterar o passo agora. Termine primeiro a sequência ou a definição do início e fim.",
                "De stapgrootte kan nu niet worden gewijzigd. Rond eerst de reeks of het markeren van begin en einde af.",
                "目前無法變更步長，請先結束執行或起終點標記再試。",
                "Nie można teraz zmienić kroku. Najpierw zakończ serię lub oznaczanie początku i końca.");
            TriggerText("calc.applied", "已应用到主界面的步长。", "Applied to the step size in the main window.",
                "Als Schrittweite im Hauptfenster übernommen.", "Pas appliqué dans la fenêtre principale.",
                "Passo applicato nella finestra principale.", "Paso aplicado en la ventana principal.",
                "メイン画面のステップ幅に適用しました。", "메인 화면의 스텝 간격에 적용했습니다.",
                "Passo aplicado na janela principal.", "Toegepast op de stapgrootte in het hoofdvenster.",
                "已套用至主畫面的步長。", "Zastosowano długość kroku w oknie głównym.");
            // The range 0.3 µm–2000 mm is a literal in every language. Its lower bound agrees with
            // calc.applyNote and error.step, and none of the texts derive it from a value in code.
            TriggerText("calc.outOfRange", "建议步长超出可应用范围（0.3 µm–2000 mm）。请调整重叠率或镜头参数后重新计算。",
                "The recommended step is outside the applicable range (0.3 µm–2000 mm). Adjust the overlap or lens parameters and calculate again.",
                "Die empfohlene Schrittweite liegt außerhalb des zulässigen Bereichs (0,3 µm–2000 mm). Überlappung oder Objektivparameter ändern und neu berechnen.",
                "Le pas recommandé est hors plage (0,3 µm–2000 mm). Ajustez le recouvrement ou les paramètres de l’objectif, puis recalculez.",
                "Il passo consigliato è fuori intervallo (0,3 µm–2000 mm). Modifica sovrapposizione o parametri dell’obiettivo e ricalcola.",
                "El paso recomendado está fuera del rango aplicable (0,3 µm–2000 mm). Ajuste el solapamiento o los parámetros del objetivo y vuelva a calcular.",
                "推奨幅が適用範囲（0.3 µm～2000 mm）外です。重なり率やレンズの条件を調整して再計算してください。",
                "권장 간격이 적용 범위(0.3 µm~2000 mm)를 벗어났습니다. 겹침 비율이나 렌즈 매개변수를 조정한 후 다시 계산하세요.",
                "O passo recomendado está fora do intervalo aplicável (0,3 µm–2000 mm). Ajuste a sobreposição ou os parâmetros da objetiva e calcule novamente.",
                "De aanbevolen stap valt buiten het toepasbare bereik (0,3 µm–2000 mm). Pas de overlap of lensparameters aan en bereken opnieuw.",
                "建議步長超出可套用範圍（0.3 µm–2000 mm）。請調整重疊率或鏡頭參數後重新計算。",
                "Zalecany krok jest poza zakresem (0,3 µm–2000 mm). Zmień nakładanie lub parametry obiektywu i oblicz ponownie.");
            TriggerText("calc.invalid", "参数无法计算，请检查宽度、倍率和 NA 数值。", "Cannot calculate these parameters. Check widths, magnification and NA.",
                "Diese Parameter sind nicht berechenbar. Breiten, Vergrößerung und NA prüfen.", "Calcul impossible. Vérifiez les largeurs, le grandissement et NA.",
                "Calcolo impossibile. Controlla larghezze, ingrandimento e NA.", "No se pueden calcular estos parámetros. Revise anchuras, aumento y NA.",
                "計算できません。幅・倍率・NAの値を確認してください。", "계산할 수 없습니다. 너비, 배율, NA 값을 확인하세요.",
                "Não é possível calcular. Verifique as larguras, a ampliação e NA.",
                "Berekening niet mogelijk. Controleer breedtes, vergroting en NA.",
                "參數無法計算，請檢查寬度、倍率和 NA 數值。",
                "Nie można obliczyć. Sprawdź szerokości, powiększenie i NA.");
        }
        static void AddCommunicationTranslations() {
            // The numbered keys communication.C00 to C05 are plain lookup keys with no other
            // meaning in this class. A new number only becomes usable once a matching key is
            // registered in all twelve languages here. Until then, Text throws
            // KeyNotFoundException for it.
            TriggerText("communication.C00", "无法确认控制盒当前状态。", "The controller state could not be confirmed.",
                "Der Controllerstatus konnte nicht bestätigt werden.", "L’état du contrôleur n’a pas pu être confirmé.",
                "Impossibile confermare lo stato del controller.", "No se pudo confirmar el estado del controlador.",
                "コントローラーの状態を確認できませんでした。", "컨트롤러 상태를 확인할 수 없습니다.",
                "Não foi possível confirmar o estado do controlador.", "De controllerstatus kon niet worden bevestigd.",
                "無法確認控制盒目前狀態。", "Nie można potwierdzić stanu sterownika.");
            TriggerText("communication.C01", "指令未能发出：程序处理指令失败。", "The command could not be sent: command processing failed.",
                "Befehl nicht gesendet: Befehlsverarbeitung fehlgeschlagen.", "Commande non envoyée : échec du traitement.",
                "Comando non inviato: elaborazione non riuscita.", "Comando no enviado: falló su procesamiento.",
                "指令を処理できず、送信できませんでした。", "명령 처리 실패로 명령을 보내지 못했습니다.",
                "Comando não enviado: falha no processamento.", "Opdracht niet verzonden: verwerking mislukt.",
                "指令未能發出：程式處理指令失敗。", "Nie wysłano polecenia: błąd przetwarzania.");
            TriggerText("communication.C02", "向控制盒发送指令失败。", "Sending the command to the controller failed.",
                "Senden des Befehls an den Controller fehlgeschlagen.", "Échec de l’envoi de la commande au contrôleur.",
                "Invio del comando al controller non riuscito.", "Falló el envío del comando al controlador.",
                "コントローラーへの指令送信に失敗しました。", "컨트롤러로 명령을 보내지 못했습니다.",
                "Falha ao enviar o comando ao controlador.", "Verzenden van de opdracht naar de controller mislukt.",
                "向控制盒傳送指令失敗。", "Nie udało się wysłać polecenia do sterownika.");
            TriggerText("communication.C03", "读取控制盒反馈失败。", "Reading the controller feedback failed.",
                "Lesen der Controllerantwort fehlgeschlagen.", "Échec de la lecture de la réponse du contrôleur.",
                "Lettura della risposta del controller non riuscita.", "Falló la lectura de la respuesta del controlador.",
                "コントローラーからの応答を読み取れませんでした。", "컨트롤러 응답을 읽지 못했습니다.",
                "Falha ao ler a resposta do controlador.", "Lezen van het controllerantwoord mislukt.",
                "讀取控制盒回饋失敗。", "Nie udało się odczytać odpowiedzi sterownika.");
            TriggerText("communication.C04", "未在等待时间内收到动作完成反馈。", "No completion feedback arrived before the timeout.",
                "Keine Abschlussmeldung innerhalb der Wartezeit empfangen.", "Aucune confirmation de fin reçue dans le délai prévu.",
                "Nessuna conferma di completamento entro il tempo previsto.", "No llegó la confirmación de finalización dentro del plazo.",
                "待機時間内に動作完了の応答が届きませんでした。", "대기 시간 내에 동작 완료 응답이 도착하지 않았습니다.",
                "Nenhuma confirmação de conclusão recebida dentro do prazo.", "Geen bevestiging van voltooiing binnen de wachttijd ontvangen.",
                "未在等待時間內收到動作完成回饋。", "Nie otrzymano potwierdzenia zakończenia w wyznaczonym czasie.");
            TriggerText("communication.C05", "设备连接已不可用。", "The device connection is no longer available.",
                "Die Geräteverbindung ist nicht mehr verfügbar.", "La connexion à l’appareil n’est plus disponible.",
                "La connessione al dispositivo non è più disponibile.", "La conexión con el dispositivo ya no está disponible.",
                "デバイスへの接続を利用できなくなりました。", "장치 연결을 더 이상 사용할 수 없습니다.",
                "A conexão com o dispositivo não está mais disponível.", "De apparaatverbinding is niet meer beschikbaar.",
                "裝置連線已無法使用。", "Połączenie z urządzeniem nie jest już dostępne.");
            // In every language this text ends with a colon and no trailing space: a full-width
            // colon in Simplified and Traditional Chinese and Japanese, and an ordinary colon
            // elsewhere. Anything placed after it must bring its own spacing.
            TriggerText("communication.report", "诊断记录已保存：", "Diagnostic report saved:",
                "Diagnosebericht gespeichert:", "Rapport de diagnostic enregistré :", "Rapporto diagnostico salvato:",
                "Informe de diagnóstico guardado:", "診断記録の保存先：", "진단 기록 저장 위치:",
                "Relatório de diagnóstico salvo:", "Diagnoserapport opgeslagen:", "診斷記錄已儲存：",
                "Zapisano raport diagnostyczny:");
        }

        /// <summary>
        /// Runs once, before any other member of the class is reached. The empty tables must exist
        /// before the first fill call, because Add, TriggerText and MouseText index packages by
        /// code, and a missing table would throw KeyNotFoundException. The order of the fill calls
        /// is deliberate. Every Add call, here and in the status and error groups, must come before
        /// AddPolishTranslations, which checks Polish against English as it stands at that moment.
        /// That check must in turn come before AddSettingsMenuTranslations replaces menu.language.
        /// </summary>
        static UILanguages() {
            // Dictionary.Add throws on a repeated key. Because the comparer ignores case, two
            // codes that differ only in letter case would also collide here and stop
            // initialization.
            foreach (string code in codes) {
                // Each table uses an ordinal comparer, so key lookups are exact, case-sensitive
                // and independent of the current culture.
                packages.Add(code, new Hashtable(StringComparer.Ordinal));
            }
            // Add takes eleven texts in codes order, so zh receives the first string and zh-Hant
            // the eleventh. The Polish value for this key, and for every other Add key, is
            // inserted later by AddPolishTranslations, which fails initialization if one is
            // missing.
            Add("lbl_01",
                "请选择端口", "Select device", "Gerät wählen", "Choisir l’appareil", "Scegli dispositivo",
                "Elegir dispositivo", "ポートを選択", "포트 선택", "Selecionar dispositivo", "Apparaat kiezen", "請選擇連接埠");
            Add("lbl_02_01",
                "稳定时间", "Settling time", "Stabilisierungszeit", "Temps de stabilisation", "Tempo di stabilizzazione",
                "Tiempo de estabilización", "安定待ち時間", "안정화 시간", "Tempo de estabilização", "Stabilisatietijd", "穩定時間");
            // Labels like this one embed their accepted range as text, with each language's own
            // decimal separator. The same ranges are restated in the matching error and tip texts,
            // and nothing here derives one from another, so a changed range has to be edited in
            // every one of them.
            Add("lbl_02_02",
                "秒（0.3–99）", "seconds (0.3–99)", "Sekunden (0,3–99)", "secondes (0,3–99)", "secondi (0,3–99)",
                "segundos (0,3–99)", "秒（0.3–99）", "초 (0.3–99)", "segundos (0,3–99)", "seconden (0,3–99)", "秒（0.3–99）");
            Add("lbl_03_01",
                "每步快门数", "Shutters per step", "Aufnahmen pro Schritt", "Photos par pas", "Scatti per passo",
                "Fotos por paso", "ステップごとの撮影枚数", "스텝당 촬영 수", "Fotos por passo", "Opnamen per stap", "每步快門數");
            Add("lbl_03_02",
                "次（1–99）", "shots (1–99)", "Bilder (1–99)", "photos (1–99)", "scatti (1–99)",
                "fotos (1–99)", "枚（1–99）", "장 (1–99)", "fotos (1–99)", "foto’s (1–99)", "次（1–99）");
            Add("lbl_04_01",
                "快门间隔时间", "Interval of shutters", "Auslöseintervall", "Intervalle des photos", "Intervallo tra scatti",
                "Intervalo entre fotos", "撮影間隔", "촬영 간격", "Intervalo entre fotos", "Opname-interval", "快門間隔時間");
            Add("lbl_04_02",
                "秒（0.3–200）", "seconds (0.3–200)", "Sekunden (0,3–200)", "secondes (0,3–200)", "secondi (0,3–200)",
                "segundos (0,3–200)", "秒（0.3–200）", "초 (0.3–200)", "segundos (0,3–200)", "seconden (0,3–200)", "秒（0.3–200）");
            Add("lbl_05_01",
                "回程差", "Backlash", "Umkehrspiel", "Jeu mécanique", "Gioco meccanico", "Holgura mecánica",
                "バックラッシュ", "백래시", "Folga mecânica", "Speling", "回程差");
            Add("lbl_05_02",
                "微米（1–220）", "µm (1–220)", "µm (1–220)", "µm (1–220)", "µm (1–220)", "µm (1–220)",
                "µm（1–220）", "µm (1–220)", "µm (1–220)", "µm (1–220)", "微米（1–220）");
            Add("lbl_06_01",
                "运行模式", "Run mode", "Betriebsart", "Mode", "Modalità", "Modo", "動作モード", "동작 모드", "Modo", "Modus", "執行模式");
            Add("lbl_07_01",
                "结束后", "After done", "Nach Abschluss", "À la fin", "Al termine", "Al terminar", "完了後", "완료 후", "Ao terminar", "Na afloop", "結束後");
            Add("lbl_08_01",
                "步长", "Step length", "Schrittweite", "Longueur du pas", "Lunghezza del passo", "Longitud del paso",
                "ステップ幅", "스텝 간격", "Tamanho do passo", "Stapgrootte", "步長");
            Add("lbl_09_01",
                "总距离", "Total distance", "Gesamtstrecke", "Distance totale", "Distanza totale", "Distancia total",
                "総移動距離", "총 이동 거리", "Distância total", "Totale afstand", "總距離");
            // Even where most languages share the same text, all eleven values must be written
            // out, because Add rejects a shorter list and any blank entry.
            Add("lbl_09_02",
                "微米", "µm", "µm", "µm", "µm", "µm", "µm", "µm", "µm", "µm", "微米");
            Add("lbl_10_01",
                "总步数", "Total Steps", "Schritte gesamt", "Nombre de pas", "Passi totali", "Pasos totales",
                "総ステップ数", "총 스텝 수", "Total de passos", "Totaal stappen", "總步數");
            Add("lbl_10_02",
                "步数", "steps", "Schritte", "pas", "passi", "pasos", "ステップ", "스텝", "passos", "stappen", "步數");
            Add("lbl_11_01",
                "总行程", "Total distance", "Gesamtstrecke", "Distance totale", "Distanza totale", "Distancia total",
                "総移動距離", "총 이동 거리", "Distância total", "Totale afstand", "總行程");
            Add("lbl_11_02",
                "毫米", "mm", "mm", "mm", "mm", "mm", "mm", "mm", "mm", "mm", "毫米");
            Add("lbl_12_01",
                "总步数/剩余", "Total/Left", "Gesamt/Rest", "Total/Restant", "Totali/Rimanenti", "Total/Restantes",
                "合計／残り", "전체/남은 스텝", "Total/Restantes", "Totaal/Resterend", "總步數／剩餘");
            Add("lbl_13_01",
                "预计剩余", "Estimated time", "Restzeit (ca.)", "Temps restant estimé", "Tempo residuo stimato",
                "Tiempo restante estimado", "推定残り時間", "예상 남은 시간", "Tempo restante estimado",
                "Geschatte resttijd", "預計剩餘");
            Add("lbl_13_02",
                "秒", "seconds", "Sekunden", "secondes", "secondi", "segundos", "秒", "초", "segundos", "seconden", "秒");
            Add("lbl_14_01",
                "循环", "loop", "Schleifen", "Boucles", "Cicli", "Ciclos", "繰り返し", "반복", "Ciclos", "Herhalingen", "循環");
            Add("lbl_14_02",
                "剩余次数", "loop left", "Verbleibend", "Restantes", "Rimanenti", "Restantes", "残り回数", "남은 횟수", "Restantes", "Resterend", "剩餘次數");
            Add("lbl_15_01",
                "间隔", "gap", "Intervall", "Intervalle", "Intervallo", "Intervalo", "間隔", "간격", "Intervalo", "Interval", "間隔");
            Add("lbl_15_02",
                "秒", "s", "s", "s", "s", "s", "秒", "초", "s", "s", "秒");
            Add("lbl_15_03",
                "剩余时间", "time left", "Restzeit", "Temps restant", "Tempo residuo", "Tiempo restante",
                "残り時間", "남은 시간", "Tempo restante", "Resterende tijd", "剩餘時間");
            Add("lbl_15_05",
                "分钟", "min", "min", "min", "min", "min", "分", "분", "min", "min", "分鐘");
            Add("btn_back",
                "后退", "Backward", "Zurück", "Reculer", "Indietro", "Retroceder", "後退", "뒤로", "Recuar", "Achteruit", "後退");
            Add("btn_check",
                "校准", "Calibrate", "Kalibrieren", "Calibrer", "Calibra", "Calibrar", "キャリブレーション", "보정", "Calibrar", "Kalibreren", "校準");
            Add("btn_connect",
                "连接", "Connect", "Verbinden", "Connecter", "Connetti", "Conectar", "接続", "연결", "Conectar", "Verbinden", "連接");
            Add("btn_disconnect",
                "断开连接", "Disconnect", "Trennen", "Déconnecter", "Disconnetti", "Desconectar",
                "切断", "연결 해제", "Desconectar", "Verbreken", "中斷連接");
            Add("btn_go",
                "前进", "Forward", "Vorwärts", "Avancer", "Avanti", "Avanzar", "前進", "앞으로", "Avançar", "Vooruit", "前進");
            Add("btn_mark_start",
                "设为起点", "Set Start", "Startpunkt setzen", "Définir le début", "Imposta inizio", "Fijar inicio",
                "始点に設定", "시작점 설정", "Definir início", "Begin instellen", "設為起點");
            Add("btn_mark_end",
                "设为终点", "Set End", "Endpunkt setzen", "Définir la fin", "Imposta fine", "Fijar fin",
                "終点に設定", "끝점 설정", "Definir fim", "Einde instellen", "設為終點");
            Add("btn_one_back",
                "后退一步", "Step Backward", "Ein Schritt zurück", "Reculer d’un pas", "Un passo indietro",
                "Un paso atrás", "1 ステップ後退", "한 스텝 뒤로", "Um passo atrás", "Eén stap terug", "後退一步");
            Add("btn_one_go",
                "前进一步", "Step Forward", "Ein Schritt vor", "Avancer d’un pas", "Un passo avanti",
                "Un paso adelante", "1 ステップ前進", "한 스텝 앞으로", "Um passo à frente", "Eén stap vooruit", "前進一步");
            Add("btn_save",
                "保存设置", "Save", "Speichern", "Enregistrer", "Salva", "Guardar", "設定を保存", "설정 저장", "Salvar", "Opslaan", "儲存設定");
            Add("btn_shutter",
                "拍张试试", "Shutter", "Auslösen", "Déclencher", "Scatta", "Disparar", "テスト撮影", "시험 촬영", "Disparar", "Foto maken", "試拍");
            Add("btn_start",
                "运行", "Run", "Start", "Démarrer", "Avvia", "Iniciar", "開始", "시작", "Iniciar", "Starten", "開始");
            Add("btn_stop",
                "停", "Stop", "Stopp", "Arrêter", "Ferma", "Detener", "停止", "정지", "Parar", "Stoppen", "停止");
            Add("btn_load",
                "加载", "Load", "Laden", "Charger", "Carica", "Cargar", "読み込み", "불러오기", "Carregar", "Laden", "載入");
            Add("btn_save_as",
                "另存为", "Save As", "Speichern unter", "Enregistrer sous", "Salva con nome", "Guardar como",
                "名前を付けて保存", "다른 이름으로 저장", "Salvar como", "Opslaan als", "另存新檔");
            Add("grp_params",
                "参数设置", "Settings", "Einstellungen", "Paramètres", "Impostazioni", "Ajustes", "パラメーター設定", "매개변수 설정", "Configurações", "Instellingen", "參數設定");
            Add("grp_connect",
                "连接", "Connection", "Verbindung", "Connexion", "Connessione", "Conexión", "接続", "연결", "Conexão", "Verbinding", "連接");
            Add("chk_by_distance",
                "按行程", "By distance", "Nach Strecke", "Par distance", "Per distanza", "Por distancia",
                "距離を指定", "거리 지정", "Por distância", "Op afstand", "依行程");
            Add("chk_e2e",
                "从起点到终点", "Start To End", "Start bis Ende", "Du début à la fin", "Da inizio a fine", "Inicio a fin",
                "始点から終点", "시작점에서 끝점", "Início ao fim", "Begin tot eind", "從起點到終點");
            Add("chk_beep",
                "吱一声", "beep", "Signalton", "Signal sonore", "Segnale acustico", "Sonido", "通知音", "알림음", "Sinal sonoro", "Geluidssignaal", "提示音");
            Add("chk_return",
                "返回起点", "return", "Zurück zum Start", "Retour au départ", "Torna all’inizio", "Volver al inicio",
                "始点に戻る", "시작점으로 복귀", "Voltar ao início", "Terug naar begin", "返回起點");
            // The unit labels are echoed inside the calc.applyNote and error.step sentences of
            // each language, so renaming a unit means editing those sentences as well.
            Add("unit.fast",
                "毫米（快）", "mm (fast)", "mm (schnell)", "mm (rapide)", "mm (veloce)", "mm (rápido)",
                "mm（高速）", "mm (고속)", "mm (rápido)", "mm (snel)", "毫米（快）");
            Add("unit.slow",
                "微米（慢）", "µm (slow)", "µm (langsam)", "µm (lent)", "µm (lento)", "µm (lento)",
                "µm（低速）", "µm (저속)", "µm (lento)", "µm (langzaam)", "微米（慢）");
            // This text never reaches users: AddSettingsMenuTranslations later removes
            // menu.language from every table and re-adds it with new wording. The entry must still
            // be here, because AddPolishTranslations also adds menu.language to the Polish table.
            // Dropping it only from this call would leave Polish with one key more than English
            // and trip the count check.
            Add("menu.language", "语言 / Language", "Language", "Sprache / Language", "Langue / Language",
                "Lingua / Language", "Idioma / Language", "言語 / Language", "언어 / Language",
                "Idioma / Language", "Taal / Language", "語言 / Language");
            Add("menu.connection", "连接", "Connection", "Verbindung", "Connexion", "Connessione",
                "Conexión", "接続", "연결", "Conexão", "Verbinding", "連接");
            Add("menu.refresh", "刷新串口", "Refresh ports", "Ports aktualisieren", "Actualiser les ports", "Aggiorna porte",
                "Actualizar puertos", "ポートを更新", "포트 새로 고침", "Atualizar portas", "Poorten vernieuwen", "重新整理連接埠");
            Add("menu.controller", "控制盒快门", "Controller shutter", "Auslöser am Controller", "Déclencheur du contrôleur",
                "Scatto dal controller", "Disparo del controlador", "コントローラーで撮影", "컨트롤러 셔터",
                "Disparo pelo controlador", "Ontspanner via controller", "控制盒快門");
            // Each value joins a description and the *.wm pattern with a vertical bar. Only the
            // description is translated; the pattern part is identical in every language.
            Add("dialog.filter",
                "JallaRex 配置文件|*.wm", "JallaRex settings|*.wm", "JallaRex-Einstellungen|*.wm", "Paramètres JallaRex|*.wm",
                "Impostazioni JallaRex|*.wm", "Ajustes de JallaRex|*.wm", "JallaRex 設定ファイル|*.wm", "JallaRex 설정 파일|*.wm",
                "Configurações do JallaRex|*.wm", "JallaRex-instellingen|*.wm", "JallaRex 設定檔|*.wm");
            Add("dialog.open",
                "加载 JallaRex 设置", "Load JallaRex settings", "JallaRex-Einstellungen laden", "Charger les paramètres JallaRex",
                "Carica impostazioni JallaRex", "Cargar ajustes de JallaRex", "JallaRex 設定を読み込む", "JallaRex 설정 불러오기",
                "Carregar configurações do JallaRex", "JallaRex-instellingen laden", "載入 JallaRex 設定");
            Add("dialog.save",
                "保存 JallaRex 设置", "Save JallaRex settings", "JallaRex-Einstellungen speichern", "Enregistrer les paramètres JallaRex",
                "Salva impostazioni JallaRex", "Guardar ajustes de JallaRex", "JallaRex 設定を保存", "JallaRex 설정 저장",
                "Salvar configurações do JallaRex", "JallaRex-instellingen opslaan", "儲存 JallaRex 設定");
            // The 30-second figure is written separately in every language; nothing here links it
            // to a value in code.
            Add("lbl_16_04",
                "循环间隔包含拍摄与返回时间，并至少预留 30 秒。", "Allow the capture, return and at least 30 extra seconds.",
                "Das Intervall muss Aufnahme, Rückfahrt und mindestens 30 zusätzliche Sekunden umfassen.",
                "L’intervalle doit inclure la prise de vue, le retour et au moins 30 secondes supplémentaires.",
                "L’intervallo deve includere scatti, ritorno e almeno 30 secondi aggiuntivi.",
                "El intervalo debe incluir las fotos, el regreso y al menos 30 segundos adicionales.",
                "繰り返し間隔には撮影と復帰の時間に加え、30 秒以上の余裕を設けてください。",
                "반복 간격에는 촬영과 복귀 시간 외에 최소 30초의 여유를 두세요.",
                "O intervalo deve incluir as fotos, o retorno e pelo menos 30 segundos adicionais.",
                "Het interval moet de opnamen, de terugkeer en minstens 30 extra seconden omvatten.",
                "循環間隔包含拍攝與返回時間，並至少預留 30 秒。");
            // Quotes the same 0.3–200 second range as lbl_04_02 and error.interval in each
            // language, so a changed range needs all three keys edited together.
            Add("tip.interval",
                "0.3–200 秒，支持 0.1 秒增量；由电脑控制。", "0.3–200 seconds, in 0.1-second increments; controlled by the computer.",
                "0,3–200 Sekunden in 0,1-Sekunden-Schritten; vom Computer gesteuert.", "0,3–200 secondes, par pas de 0,1 seconde ; contrôle par ordinateur.",
                "0,3–200 secondi, incrementi di 0,1 secondi; controllo dal computer.", "0,3–200 segundos, en incrementos de 0,1 segundos; control desde el ordenador.",
                "0.3～200秒、0.1秒刻み。パソコンで制御します。", "0.3~200초, 0.1초 단위. 컴퓨터에서 제어합니다.",
                "0,3–200 segundos, em incrementos de 0,1 segundo; controlo pelo computador.", "0,3–200 seconden, in stappen van 0,1 seconde; bestuurd door de computer.",
                "0.3–200 秒，支援 0.1 秒增量；由電腦控制。");
            Add("tip.step",
                "距离计算采用导轨实际可表示的步长。", "Distances use the step length represented by rail pulses.",
                "Die Entfernung wird mit der durch Schienenimpulse darstellbaren Schrittweite berechnet.",
                "La distance est calculée avec le pas réalisable par les impulsions du rail.",
                "Le distanze usano il passo rappresentabile dagli impulsi della slitta.",
                "Las distancias usan el paso que permiten los pulsos del carril.", "距離はレールのパルスで実現できるステップ幅から計算します。",
                "거리는 레일 펄스로 구현 가능한 스텝 간격을 기준으로 계산합니다.", "As distâncias usam o passo representável pelos pulsos do trilho.",
                "Afstanden worden berekend met de stapgrootte die de railpulsen kunnen weergeven.",
                "距離計算採用導軌實際可表示的步長。");
            // The status and error groups use Add and cover only eleven languages, so they must
            // run before AddPolishTranslations. If either moved below it, its keys would have no
            // Polish text and the Polish check would not see them. Text for index 11 with one of
            // those keys would then throw KeyNotFoundException at run time instead of failing
            // during initialization.
            AddStatusTranslations();
            AddErrorTranslations();
            // Must follow every Add call and precede AddSettingsMenuTranslations. That later step
            // removes menu.language and re-adds it to all twelve tables. If the Polish fill ran
            // afterwards, its own insertion of menu.language would hit the existing key, and
            // Hashtable.Add would throw.
            AddPolishTranslations();
            // These groups write all twelve languages through TriggerText, so their position
            // relative to the Polish check leaves its count comparison unaffected. Each must still
            // use keys that no earlier call registered, because Hashtable.Add throws on a repeated
            // key.
            AddTriggerTranslations(); AddDeviceTranslations(); AddSetupTranslations();
            // AddVirtualMouseTranslations is the only group on this line that writes through the
            // table indexer. A key it shared with an earlier group would be overwritten silently,
            // while a later TriggerText call with the same key would throw. The other groups here
            // use TriggerText.
            AddSettingsMenuTranslations(); AddCalculatorTranslations(); AddManualStepTranslations(); AddVirtualMouseTranslations(); AddEndpointTranslations(); AddDeviceTypeTranslations(); AddCommunicationTranslations();
        }

        /// <summary>
        /// Registers one key in the eleven languages other than Polish. The params list must hold
        /// exactly codes.Length − 1 values in codes order, and the i-th value goes to codes[i], so
        /// the last code, Polish, is never written here. Every key added this way needs a matching
        /// entry in AddPolishTranslations, or initialization fails with a
        /// missing-Polish-translation error.
        /// </summary>
        static void Add(string key, params string[] translations) {
            // With twelve codes, the only accepted length is 11. Passing the Polish text as a
            // twelfth value fails here just like leaving one value out. The message names the key
            // so the faulty call can be found.
            if (translations.Length != codes.Length - 1) {
                throw new ArgumentException("Incomplete translations: " + key);
            }
            for (int i = 0; i < translations.Length; i++) {
                // Null, empty and whitespace-only values are all rejected. The message names the
                // language and key, for example "ja/lbl_01" for a blank seventh value of lbl_01.
                // Values before the blank one are already stored, but the exception aborts the
                // static constructor anyway.
                if (string.IsNullOrWhiteSpace(translations[i])) {
                    throw new ArgumentException("Empty translation: " + codes[i] + "/" + key);
                }
                // Hashtable.Add throws on an existing key, so registering the same key twice
                // through Add or TriggerText stops initialization. Only MouseText, which assigns
                // through the indexer, overwrites instead. Each table is found through the
                // case-insensitive outer dictionary.
                packages[codes[i]].Add(key, translations[i]);
            }
        }

        /// <summary>
        /// Status texts for eleven languages, registered through Add. Each key added here needs a
        /// Polish line in AddPolishTranslations. A Polish line whose key appears in no Add call
        /// makes the Polish table larger than the English one and trips the count check there.
        /// </summary>
        static void AddStatusTranslations() {
            Add("status.ready", "就绪", "Ready", "Bereit", "Prêt", "Pronto", "Listo", "準備完了", "준비됨",
                "Pronto", "Gereed", "就緒");
            Add("status.connected", "已连接", "Connected", "Verbunden", "Connecté", "Connesso", "Conectado", "接続済み", "연결됨",
                "Conectado", "Verbonden", "已連接");
            Add("status.disconnected", "连接已断开", "Disconnected", "Getrennt", "Déconnecté", "Disconnesso", "Desconectado",
                "切断済み", "연결 해제됨", "Desconectado", "Verbinding verbroken", "連接已中斷");
            Add("status.preparing", "正在准备；可随时停止", "Preparing; Stop is available",
                "Vorbereitung; Stopp ist jederzeit möglich", "Préparation ; arrêt possible à tout moment",
                "Preparazione; è possibile fermare in qualsiasi momento", "Preparando; puede detenerse en cualquier momento",
                "準備中：いつでも停止できます", "준비 중: 언제든 정지할 수 있습니다", "Preparando; é possível parar a qualquer momento",
                "Bezig met voorbereiden; stoppen is mogelijk", "正在準備；可隨時停止");
            Add("status.running", "正在拍摄；时间为预计值", "Capturing; time is an estimate",
                "Aufnahme läuft; Zeit ist geschätzt", "Prise de vue ; durée estimée", "Acquisizione in corso; tempo stimato",
                "Capturando; el tiempo es estimado", "撮影中：時間は推定値です", "촬영 중: 시간은 예상값입니다",
                "Capturando; o tempo é estimado", "Bezig met opnemen; tijd is een schatting", "正在拍攝；時間為預計值");
            Add("status.waiting", "等待下一轮", "Waiting for the next loop", "Warten auf die nächste Schleife",
                "En attente de la prochaine boucle", "In attesa del ciclo successivo", "Esperando el siguiente ciclo",
                "次の繰り返しを待機中", "다음 반복 대기 중", "Aguardando o próximo ciclo",
                "Wachten op de volgende herhaling", "等待下一輪");
            Add("status.finished", "预计本轮已完成", "Estimated cycle complete", "Schleife voraussichtlich abgeschlossen",
                "Boucle estimée terminée", "Ciclo presumibilmente completato", "Se estima que el ciclo ha terminado",
                "現在の繰り返しは完了した見込みです", "현재 반복이 완료된 것으로 예상됩니다",
                "Estima-se que o ciclo foi concluído", "Herhaling naar schatting voltooid", "預計本輪已完成");
            Add("status.stopping", "正在停止", "Stopping", "Wird gestoppt", "Arrêt en cours", "Arresto in corso",
                "Deteniendo", "停止中", "정지 중", "Parando", "Bezig met stoppen", "正在停止");
            Add("status.stopped", "已取消本地任务并发送停止", "Local task cancelled; Stop sent",
                "Lokale Aufgabe abgebrochen; Stopp gesendet", "Tâche locale annulée ; arrêt envoyé",
                "Attività locale annullata; arresto inviato", "Tarea local cancelada; parada enviada",
                "ローカルタスクを取り消し、停止命令を送信しました", "로컬 작업을 취소하고 정지 명령을 전송했습니다",
                "Tarefa local cancelada; parada enviada", "Lokale taak geannuleerd; stopopdracht verzonden",
                "已取消本機工作並傳送停止命令");
            Add("status.stop-error", "本地任务已取消，但停止指令发送失败；请检查控制盒",
                "Local task cancelled, but Stop could not be sent; check the controller",
                "Lokale Aufgabe abgebrochen, aber Stopp konnte nicht gesendet werden; Controller prüfen",
                "Tâche locale annulée, mais l’arrêt n’a pas pu être envoyé ; vérifiez le contrôleur",
                "Attività locale annullata, ma arresto non inviato; controllare il controller",
                "Tarea local cancelada, pero no se pudo enviar la parada; revise el controlador",
                "ローカルタスクは取り消されましたが停止命令を送信できません。コントローラーを確認してください",
                "로컬 작업은 취소했지만 정지 명령을 전송하지 못했습니다. 컨트롤러를 확인하세요",
                "Tarefa local cancelada, mas a parada não pôde ser enviada; verifique o controlador",
                "Lokale taak geannuleerd, maar stoppen kon niet worden verzonden; controleer de controller",
                "本機工作已取消，但停止命令傳送失敗；請檢查控制盒");
            Add("status.save-error", "设置保存失败，请检查配置目录", "Could not save settings; check the profile directory",
                "Einstellungen konnten nicht gespeichert werden; Profilordner prüfen", "Impossible d’enregistrer les paramètres ; vérifiez le dossier des profils",
                "Impossibile salvare le impostazioni; controllare la cartella dei profili", "No se pudieron guardar los ajustes; revise la carpeta de perfiles",
                "設定を保存できません。設定フォルダーを確認してください", "설정을 저장할 수 없습니다. 설정 폴더를 확인하세요",
                "Não foi possível salvar as configurações; verifique a pasta de perfis", "Instellingen konden niet worden opgeslagen; controleer de profielmap",
                "設定儲存失敗，請檢查設定目錄");
            Add("status.load-error", "上次配置无法读取，已使用默认设置", "Previous profile could not be loaded; defaults are in use",
                "Letztes Profil konnte nicht geladen werden; Standardwerte werden verwendet", "Le dernier profil n’a pas pu être chargé ; valeurs par défaut utilisées",
                "Impossibile caricare l’ultimo profilo; uso delle impostazioni predefinite", "No se pudo cargar el perfil anterior; se usan los valores predeterminados",
                "前回の設定を読み込めません。初期設定を使用しています", "이전 설정을 불러올 수 없어 기본 설정을 사용합니다",
                "Não foi possível carregar o perfil anterior; usando os valores padrão", "Vorig profiel kon niet worden geladen; standaardwaarden zijn actief",
                "上次設定無法讀取，已使用預設值");
            Add("status.invalid", "参数无效，请检查步长和总距离", "Invalid settings; check step length and total distance",
                "Ungültige Einstellungen; Schrittweite und Gesamtstrecke prüfen", "Paramètres invalides ; vérifiez le pas et la distance totale",
                "Impostazioni non valide; controllare passo e distanza totale", "Ajustes no válidos; revise el paso y la distancia total",
                "設定が無効です。ステップ幅と総移動距離を確認してください", "설정이 올바르지 않습니다. 스텝 간격과 총 거리를 확인하세요",
                "Configurações inválidas; verifique o passo e a distância total", "Ongeldige instellingen; controleer stapgrootte en totale afstand",
                "參數無效，請檢查步長和總距離");
            Add("status.marked", "起点已记录；请向前移动后设置终点",
                "Start marked; move forward and mark the end", "Startpunkt gesetzt; vorwärts fahren und Endpunkt setzen",
                "Début défini ; avancez puis définissez la fin", "Inizio impostato; avanzare e impostare la fine", "Inicio fijado; avance y fije el fin",
                "始点を記録しました。前進して終点を設定してください", "시작점을 기록했습니다. 앞으로 이동한 후 끝점을 설정하세요",
                "Início definido; avance e defina o fim", "Begin ingesteld; beweeg vooruit en stel het einde in", "起點已記錄；請向前移動後設定終點");
            Add("status.range", "起终点范围已记录", "Start-to-end range recorded", "Bereich zwischen Start und Ende gespeichert",
                "Plage du début à la fin enregistrée", "Intervallo tra inizio e fine registrato", "Recorrido entre inicio y fin registrado",
                "始点から終点までの範囲を記録しました", "시작점과 끝점 사이의 범위를 기록했습니다",
                "Percurso entre início e fim registrado", "Bereik tussen begin en einde vastgelegd", "起終點範圍已記錄");
            Add("status.camera-error", "相机联动失败，已取消当前任务；请检查目标窗口", "Camera trigger failed; the task was cancelled. Check the camera window",
                "Kameraauslösung fehlgeschlagen; Aufgabe abgebrochen. Kamerafenster prüfen", "Échec du déclenchement ; tâche annulée. Vérifiez la fenêtre du logiciel photo",
                "Scatto della fotocamera non riuscito; attività annullata. Controllare la finestra", "Falló el disparo de la cámara; tarea cancelada. Revise la ventana de la cámara",
                "カメラ連動に失敗し、タスクを取り消しました。対象ウィンドウを確認してください", "카메라 연동에 실패하여 작업을 취소했습니다. 대상 창을 확인하세요",
                "Falha no disparo da câmera; tarefa cancelada. Verifique a janela da câmera",
                "Camera-aansturing mislukt; taak geannuleerd. Controleer het cameravenster",
                "相機連動失敗，已取消目前工作；請檢查目標視窗");
            Add("status.jogging", "正在移动；释放鼠标或点击停止", "Moving; release the mouse or click Stop",
                "Bewegung läuft; Maustaste loslassen oder Stopp wählen", "Déplacement ; relâchez la souris ou cliquez sur Arrêter",
                "Movimento in corso; rilasciare il mouse o premere Ferma", "Moviendo; suelte el ratón o pulse Detener",
                "移動中：マウスを離すか停止を押してください", "이동 중: 마우스를 놓거나 정지를 누르세요",
                "Movendo; solte o mouse ou clique em Parar", "Bezig met bewegen; laat de muisknop los of klik op Stoppen",
                "正在移動；放開滑鼠或按下停止");
        }

        /// <summary>
        /// Error texts for eleven languages, with the same Polish pairing requirement as the status
        /// group. The error keys registered elsewhere through TriggerText or MouseText carry their
        /// Polish text in place. They must not be repeated in AddPolishTranslations, where English
        /// would not yet hold them.
        /// </summary>
        static void AddErrorTranslations() {
            Add("error.waiting", "稳定时间必须为 0.3–99 秒。", "Settling time must be 0.3–99 seconds.",
                "Die Stabilisierungszeit muss 0,3–99 Sekunden betragen.", "Le temps de stabilisation doit être de 0,3 à 99 secondes.",
                "Il tempo di stabilizzazione deve essere di 0,3–99 secondi.", "El tiempo de estabilización debe ser de 0,3 a 99 segundos.",
                "安定待ち時間は 0.3～99 秒にしてください。", "안정화 시간은 0.3~99초여야 합니다.",
                "O tempo de estabilização deve ser de 0,3 a 99 segundos.", "De stabilisatietijd moet 0,3–99 seconden zijn.",
                "穩定時間必須為 0.3–99 秒。");
            Add("error.shutters", "每步快门数必须为 1–99 次。", "Shutters per step must be 1–99.",
                "Die Anzahl der Aufnahmen pro Schritt muss 1–99 betragen.", "Le nombre de photos par pas doit être compris entre 1 et 99.",
                "Gli scatti per passo devono essere da 1 a 99.", "El número de fotos por paso debe ser de 1 a 99.",
                "ステップごとの撮影枚数は 1～99 枚にしてください。", "스텝당 촬영 수는 1~99장이어야 합니다.",
                "O número de fotos por passo deve ser de 1 a 99.", "Het aantal opnamen per stap moet 1–99 zijn.",
                "每步快門數必須為 1–99 次。");
            // error.interval and error.interval-integer carry the same text in every language, but
            // they are separate keys, so editing one leaves the other unchanged.
            Add("error.interval", "快门间隔必须为 0.3–200 秒。", "Shutter interval must be 0.3–200 seconds.",
                "Das Auslöseintervall muss 0.3–200 Sekunden betragen.", "L’intervalle des photos doit être de 0,3 à 200 secondes.",
                "L’intervallo tra scatti deve essere di 0.3–200 secondi.", "El intervalo entre fotos debe ser de 0,3 a 200 segundos.",
                "撮影間隔は 0.3～200 秒にしてください。", "촬영 간격은 0.3~200초여야 합니다.",
                "O intervalo entre fotos deve ser de 0,3 a 200 segundos.",
                "Het opname-interval moet 0.3–200 seconden zijn.", "快門間隔必須為 0.3–200 秒。");
            Add("error.backlash", "回程差必须为 1–220 微米。", "Backlash must be 1–220 µm.", "Das Umkehrspiel muss 1–220 µm betragen.",
                "Le jeu mécanique doit être de 1 à 220 µm.", "Il gioco meccanico deve essere di 1–220 µm.", "La holgura mecánica debe ser de 1 a 220 µm.",
                "バックラッシュは 1～220 µm にしてください。", "백래시는 1~220 µm여야 합니다.", "A folga mecânica deve ser de 1 a 220 µm.",
                "De speling moet 1–220 µm zijn.", "回程差必須為 1–220 微米。");
            Add("error.mode", "配置中的运行模式或步长单位无效，原有参数已保留。",
                "The profile has an invalid mode or unit; existing settings were preserved.",
                "Das Profil enthält eine ungültige Betriebsart oder Einheit; bisherige Einstellungen bleiben erhalten.",
                "Le profil contient un mode ou une unité invalide ; les paramètres existants sont conservés.",
                "Il profilo contiene una modalità o un’unità non valida; le impostazioni esistenti sono conservate.",
                "El perfil contiene un modo o una unidad no válidos; se conservaron los ajustes existentes.",
                "設定ファイルのモードまたは単位が無効です。現在の設定を保持しました。", "설정 파일의 모드 또는 단위가 올바르지 않아 기존 설정을 유지했습니다.",
                "O perfil contém modo ou unidade inválidos; as configurações existentes foram preservadas.",
                "Het profiel bevat een ongeldige modus of eenheid; bestaande instellingen zijn behouden.",
                "設定中的執行模式或步長單位無效，已保留原有參數。");
            Add("error.step", "步长超出允许范围。毫米模式最小 0.01 mm，微米模式最小 0.3 μm。",
                "Step length is out of range. Minimum: 0.01 mm in fast mode, 0.3 µm in slow mode.",
                "Schrittweite außerhalb des Bereichs. Minimum: 0,01 mm im schnellen Modus, 0,3 µm im langsamen Modus.",
                "Pas hors limites. Minimum : 0,01 mm en mode rapide, 0,3 µm en mode lent.",
                "Passo fuori intervallo. Minimo: 0,01 mm in modalità veloce, 0,3 µm in modalità lenta.",
                "Paso fuera de rango. Mínimo: 0,01 mm en modo rápido y 0,3 µm en modo lento.",
                "ステップ幅が範囲外です。最小値は高速モードで 0.01 mm、低速モードで 0.3 µm です。",
                "스텝 간격이 범위를 벗어났습니다. 최소값은 고속 모드 0.01 mm, 저속 모드 0.3 µm입니다.",
                "Passo fora do intervalo. Mínimo: 0,01 mm no modo rápido e 0,3 µm no modo lento.",
                "Stapgrootte buiten bereik. Minimum: 0,01 mm in snelle modus, 0,3 µm in langzame modus.",
                "步長超出允許範圍。毫米模式最小 0.01 mm，微米模式最小 0.3 μm。");
            Add("error.length", "距离必须为有效正数，并在控制盒允许的范围内。",
                "Distance must be positive, finite and within the controller range.",
                "Die Entfernung muss positiv, endlich und im Bereich des Controllers liegen.",
                "La distance doit être positive, finie et dans les limites du contrôleur.",
                "La distanza deve essere positiva, finita e nei limiti del controller.",
                "La distancia debe ser positiva, finita y estar dentro del rango del controlador.",
                "距離はコントローラーの範囲内の有限な正数にしてください。", "거리는 양수이자 유한한 값이며 컨트롤러의 허용 범위 안에 있어야 합니다.",
                "A distância deve ser positiva, finita e estar nos limites do controlador.",
                "De afstand moet positief, eindig en binnen het bereik van de controller zijn.",
                "距離必須為有效正數，並在控制盒允許的範圍內。");
            Add("error.steps", "总步数必须为 1–2000，请调整步长或距离。",
                "Total steps must be 1–2000. Adjust step length or distance.",
                "Die Gesamtzahl der Schritte muss 1–2000 betragen. Schrittweite oder Entfernung anpassen.",
                "Le nombre total de pas doit être de 1 à 2000. Ajustez le pas ou la distance.",
                "I passi totali devono essere da 1 a 2000. Regolare il passo o la distanza.",
                "El total debe ser de 1 a 2000 pasos. Ajuste el paso o la distancia.",
                "総ステップ数は 1～2000 にしてください。ステップ幅または距離を調整してください。",
                "총 스텝 수는 1~2000이어야 합니다. 스텝 간격이나 거리를 조정하세요.",
                "O total deve ser de 1 a 2000 passos. Ajuste o passo ou a distância.",
                "Het totaal moet 1–2000 stappen zijn. Pas de stapgrootte of afstand aan.",
                "總步數必須為 1–2000，請調整步長或距離。");
            Add("error.interval-integer", "快门间隔必须为 0.3–200 秒。", "Shutter interval must be 0.3–200 seconds.",
                "Das Auslöseintervall muss 0.3–200 Sekunden betragen.", "L’intervalle des photos doit être de 0,3 à 200 secondes.",
                "L’intervallo tra scatti deve essere di 0.3–200 secondi.", "El intervalo entre fotos debe ser de 0,3 a 200 segundos.",
                "撮影間隔は 0.3～200 秒にしてください。", "촬영 간격은 0.3~200초여야 합니다.",
                "O intervalo entre fotos deve ser de 0,3 a 200 segundos.",
                "Het opname-interval moet 0.3–200 seconden zijn.", "快門間隔必須為 0.3–200 秒。");
            Add("error.negative-end", "终点必须在起点前进方向。请向前移动后重试，或重新设置起点。",
                "The end must be ahead of the start. Move forward or mark a new start.",
                "Der Endpunkt muss in Vorwärtsrichtung vom Startpunkt liegen. Vorwärts fahren oder einen neuen Startpunkt setzen.",
                "La fin doit être devant le début. Avancez ou définissez un nouveau début.",
                "La fine deve essere davanti all’inizio. Avanzare o impostare un nuovo inizio.",
                "El fin debe estar delante del inicio. Avance o fije un nuevo inicio.",
                "終点は始点より前進方向に設定してください。前進するか始点を設定し直してください。",
                "끝점은 시작점의 전진 방향에 있어야 합니다. 앞으로 이동하거나 시작점을 다시 설정하세요.",
                "O fim deve estar à frente do início. Avance ou defina um novo início.",
                "Het eindpunt moet in de voorwaartse richting vanaf het begin liggen. Beweeg vooruit of stel een nieuw begin in.",
                "終點必須在起點的前進方向。請向前移動後重試，或重新設定起點。");
            Add("error.marked-step", "记录起终点期间不能改变步长或单位，请重新设置起点。",
                "Do not change step length or units while marking a range. Mark a new start.",
                "Beim Markieren des Bereichs Schrittweite und Einheit nicht ändern. Neuen Startpunkt setzen.",
                "Ne changez pas le pas ou l’unité pendant le repérage. Définissez un nouveau début.",
                "Non cambiare passo o unità durante la definizione del percorso. Impostare un nuovo inizio.",
                "No cambie el paso ni la unidad al marcar el recorrido. Fije un nuevo inicio.",
                "範囲の記録中はステップ幅や単位を変更できません。始点を設定し直してください。",
                "범위를 기록하는 동안 스텝 간격이나 단위를 바꿀 수 없습니다. 시작점을 다시 설정하세요.",
                "Não altere o passo ou a unidade ao marcar o percurso. Defina um novo início.",
                "Wijzig stapgrootte of eenheid niet tijdens het vastleggen. Stel een nieuw begin in.",
                "記錄起終點期間不能變更步長或單位，請重新設定起點。");
            Add("error.camera-missing", "未找到所选相机软件的可见窗口，请先打开软件。", "No visible window for the selected camera application was found.",
                "Kein sichtbares Fenster der gewählten Kameraanwendung gefunden. Bitte zuerst öffnen.", "Aucune fenêtre visible du logiciel photo sélectionné. Ouvrez d’abord le logiciel.",
                "Nessuna finestra visibile dell’applicazione selezionata. Aprire prima il software.", "No se encontró una ventana visible del programa de cámara elegido. Ábralo primero.",
                "選択したカメラソフトのウィンドウが見つかりません。先にソフトを起動してください。", "선택한 카메라 프로그램의 표시된 창을 찾지 못했습니다. 먼저 프로그램을 여세요.",
                "Nenhuma janela visível do aplicativo de câmera selecionado foi encontrada. Abra-o primeiro.", "Geen zichtbaar venster van de gekozen camerasoftware gevonden. Open de software eerst.",
                "找不到所選相機軟體的可見視窗，請先開啟軟體。");
            Add("error.camera-ambiguous", "找到多个相机窗口，请先将需要使用的窗口切换到前台。", "Several camera windows were found. Bring the intended window to the foreground.",
                "Mehrere Kamerafenster gefunden. Das gewünschte Fenster in den Vordergrund bringen.", "Plusieurs fenêtres photo trouvées. Placez la fenêtre souhaitée au premier plan.",
                "Trovate più finestre della fotocamera. Portare in primo piano quella desiderata.", "Se encontraron varias ventanas de cámara. Traiga al frente la que desea usar.",
                "カメラのウィンドウが複数あります。使用するウィンドウを最前面にしてください。", "카메라 창이 여러 개 있습니다. 사용할 창을 맨 앞으로 가져오세요.",
                "Foram encontradas várias janelas de câmera. Traga a janela desejada para a frente.", "Meerdere cameravensters gevonden. Breng het gewenste venster naar de voorgrond.",
                "找到多個相機視窗，請先將需要使用的視窗切換到前景。");
            Add("error.camera-focus", "无法确认相机窗口已获得输入焦点，已取消按键发送。", "The camera window could not be confirmed as the input target; no keys were sent.",
                "Das Kamerafenster konnte nicht als Eingabeziel bestätigt werden; keine Tasten gesendet.", "La fenêtre photo n’a pas pu être confirmée comme cible ; aucune touche n’a été envoyée.",
                "Impossibile confermare la finestra della fotocamera come destinazione; nessun tasto inviato.", "No se pudo confirmar el foco de la ventana de cámara; no se enviaron teclas.",
                "カメラのウィンドウに入力フォーカスがあることを確認できず、キー送信を中止しました。", "카메라 창의 입력 포커스를 확인할 수 없어 키 전송을 취소했습니다.",
                "Não foi possível confirmar a janela da câmera como destino; nenhuma tecla foi enviada.", "Het cameravenster kon niet als invoerdoel worden bevestigd; er zijn geen toetsen verzonden.",
                "無法確認相機視窗已取得輸入焦點，已取消按鍵傳送。");
            Add("error.format", "配置文件格式无效，原有参数已保留。", "The profile format is invalid; existing settings were preserved.",
                "Ungültiges Profilformat; bisherige Einstellungen bleiben erhalten.", "Le format du profil est invalide ; les paramètres existants sont conservés.",
                "Formato del profilo non valido; le impostazioni esistenti sono conservate.", "El formato del perfil no es válido; se conservaron los ajustes existentes.",
                "設定ファイルの形式が無効です。現在の設定を保持しました。", "설정 파일 형식이 올바르지 않아 기존 설정을 유지했습니다.",
                "O formato do perfil é inválido; as configurações existentes foram preservadas.", "Ongeldig profielformaat; bestaande instellingen zijn behouden.",
                "設定檔格式無效，已保留原有參數。");
            // The value is a prefix. Latin-script languages and Korean end it with a colon and a
            // space, while Simplified and Traditional Chinese and Japanese end it with a
            // full-width colon. Any text placed after it therefore needs no separator of its own.
            Add("error.failed", "操作失败：", "Operation failed: ", "Vorgang fehlgeschlagen: ", "Échec de l’opération : ", "Operazione non riuscita: ",
                "Error de la operación: ", "操作に失敗しました：", "작업 실패: ", "Falha na operação: ", "Bewerking mislukt: ", "操作失敗：");
            Add("error.communication", "控制盒通信失败。当前任务已取消，请检查连接后重新连接。",
                "Controller communication failed. The task was cancelled; check the connection and reconnect.",
                "Kommunikation mit dem Controller fehlgeschlagen. Aufgabe abgebrochen; Verbindung prüfen und neu verbinden.",
                "Échec de communication avec le contrôleur. Tâche annulée ; vérifiez la connexion et reconnectez-vous.",
                "Comunicazione con il controller non riuscita. Attività annullata; controllare e ripristinare la connessione.",
                "Falló la comunicación con el controlador. Tarea cancelada; revise la conexión y vuelva a conectar.",
                "コントローラーとの通信に失敗し、タスクを取り消しました。接続を確認して再接続してください。",
                "컨트롤러 통신에 실패하여 작업을 취소했습니다. 연결 상태를 확인한 후 다시 연결하세요.",
                "Falha na comunicação com o controlador. Tarefa cancelada; verifique a conexão e reconecte.",
                "Communicatie met de controller mislukt. Taak geannuleerd; controleer de verbinding en verbind opnieuw.",
                "控制盒通訊失敗。目前工作已取消，請檢查連接後重新連接。");
            // The menu path quoted in each language matches that language's menu.connection and
            // menu.refresh values. Renaming either menu entry means editing this text too,
            // including the separate Polish line in AddPolishTranslations.
            Add("error.no-port", "未发现串口，请连接设备后选择“连接 → 刷新串口”。",
                "No serial port was found. Connect the device, then choose Connection > Refresh ports.",
                "Kein serieller Port gefunden. Gerät anschließen, dann Verbindung > Ports aktualisieren wählen.",
                "Aucun port série trouvé. Branchez l’appareil, puis choisissez Connexion > Actualiser les ports.",
                "Nessuna porta seriale trovata. Collegare il dispositivo, poi scegliere Connessione > Aggiorna porte.",
                "No se encontró ningún puerto serie. Conecte el dispositivo y elija Conexión > Actualizar puertos.",
                "シリアルポートが見つかりません。機器を接続し、「接続 → ポートを更新」を選んでください。",
                "직렬 포트를 찾지 못했습니다. 장치를 연결한 후 연결 > 포트 새로 고침을 선택하세요.",
                "Nenhuma porta serial foi encontrada. Conecte o dispositivo e escolha Conexão > Atualizar portas.",
                "Geen seriële poort gevonden. Sluit het apparaat aan en kies Verbinding > Poorten vernieuwen.",
                "未找到序列埠，請連接裝置後選擇「連接 → 重新整理連接埠」。");
            Add("error.open-port", "无法打开所选串口。", "The selected serial port could not be opened.",
                "Der gewählte serielle Port konnte nicht geöffnet werden.", "Impossible d’ouvrir le port série sélectionné.",
                "Impossibile aprire la porta seriale selezionata.", "No se pudo abrir el puerto serie seleccionado.",
                "選択したシリアルポートを開けません。", "선택한 직렬 포트를 열 수 없습니다.",
                "Não foi possível abrir a porta serial selecionada.", "De gekozen seriële poort kon niet worden geopend.",
                "無法開啟所選序列埠。");
            Add("error.unit-change", "当前步长无法在所选模式中保持原距离，已保留原单位和步长。",
                "This step cannot be represented in the selected mode; the original units and step were preserved.",
                "Diese Schrittweite ist im gewählten Modus nicht darstellbar; ursprüngliche Einheit und Schrittweite bleiben erhalten.",
                "Ce pas n’est pas réalisable dans le mode choisi ; l’unité et le pas d’origine sont conservés.",
                "Il passo non è rappresentabile nella modalità selezionata; unità e passo originali sono conservati.",
                "El paso no se puede representar en el modo elegido; se conservaron la unidad y el paso originales.",
                "選択したモードでは現在のステップ幅を維持できません。元の単位と幅を保持しました。",
                "선택한 모드에서 현재 스텝 간격을 유지할 수 없어 기존 단위와 간격을 유지했습니다.",
                "O passo não é representável no modo selecionado; a unidade e o passo originais foram preservados.",
                "Deze stapgrootte is niet mogelijk in de gekozen modus; oorspronkelijke eenheid en stapgrootte zijn behouden.",
                "目前步長無法在所選模式中維持原距離，已保留原單位和步長。");
            Add("error.mark-first", "请先记录起点和终点。", "Mark the start and end first.", "Zuerst Start- und Endpunkt setzen.",
                "Définissez d’abord le début et la fin.", "Impostare prima l’inizio e la fine.", "Fije primero el inicio y el fin.",
                "先に始点と終点を設定してください。", "먼저 시작점과 끝점을 기록하세요.", "Defina primeiro o início e o fim.",
                "Stel eerst het begin en het einde in.", "請先記錄起點和終點。");
        }

        /// <summary>
        /// Fills the Polish table for every key registered through Add so far. It writes directly
        /// into the table because Add never reaches the last code. It then checks both directions
        /// against English: every English key must have a non-blank Polish value, and the two
        /// tables must be the same size. At this point in the constructor only Add keys exist, so
        /// English stands for the full eleven-language key set.
        /// </summary>
        static void AddPolishTranslations() {
            // This is the shared table itself, not a copy, so the inserts below change the package
            // every caller sees. Each strings.Add throws on a repeated key, so a Polish key listed
            // twice here stops initialization.
            Hashtable strings = packages["pl"];
            strings.Add("lbl_01", "Wybierz port");
            strings.Add("lbl_02_01", "Czas stabilizacji");
            strings.Add("lbl_02_02", "sekundy (0,3–99)");
            strings.Add("lbl_03_01", "Zdjęcia na krok");
            strings.Add("lbl_03_02", "zdjęcia (1–99)");
            strings.Add("lbl_04_01", "Odstęp między zdjęciami");
            strings.Add("lbl_04_02", "sekundy (0,3–200)");
            strings.Add("lbl_05_01", "Luz nawrotny");
            strings.Add("lbl_05_02", "µm (1–220)");
            strings.Add("lbl_06_01", "Tryb pracy");
            strings.Add("lbl_07_01", "Po zakończeniu");
            strings.Add("lbl_08_01", "Długość kroku");
            strings.Add("lbl_09_01", "Całkowita odległość");
            strings.Add("lbl_09_02", "µm");
            strings.Add("lbl_10_01", "Liczba kroków");
            strings.Add("lbl_10_02", "kroki");
            strings.Add("lbl_11_01", "Całkowita odległość");
            strings.Add("lbl_11_02", "mm");
            strings.Add("lbl_12_01", "Razem/Pozostało");
            strings.Add("lbl_13_01", "Szacowany czas");
            strings.Add("lbl_13_02", "sekundy");
            strings.Add("lbl_14_01", "Powtórzenia");
            strings.Add("lbl_14_02", "Pozostało");
            strings.Add("lbl_15_01", "Odstęp");
            strings.Add("lbl_15_02", "s");
            strings.Add("lbl_15_03", "Pozostały czas");
            strings.Add("lbl_15_05", "min");
            strings.Add("btn_back", "Do tyłu");
            strings.Add("btn_check", "Kalibruj");
            strings.Add("btn_connect", "Połącz");
            strings.Add("btn_disconnect", "Rozłącz");
            strings.Add("btn_go", "Do przodu");
            strings.Add("btn_mark_start", "Ustaw początek");
            strings.Add("btn_mark_end", "Ustaw koniec");
            strings.Add("btn_one_back", "Krok do tyłu");
            strings.Add("btn_one_go", "Krok do przodu");
            strings.Add("btn_save", "Zapisz");
            strings.Add("btn_shutter", "Zrób zdjęcie");
            strings.Add("btn_start", "Start");
            strings.Add("btn_stop", "Stop");
            strings.Add("btn_load", "Wczytaj");
            strings.Add("btn_save_as", "Zapisz jako");
            strings.Add("grp_params", "Ustawienia");
            strings.Add("grp_connect", "Połączenie");
            strings.Add("chk_by_distance", "Według odległości");
            strings.Add("chk_e2e", "Od początku do końca");
            strings.Add("chk_beep", "Sygnał");
            strings.Add("chk_return", "Powrót do początku");
            strings.Add("unit.fast", "mm (szybko)");
            strings.Add("unit.slow", "µm (wolno)");
            // menu.language is added here even though AddSettingsMenuTranslations later replaces
            // it in every table. Removing this line alone would leave English with a key that
            // Polish lacks, and the check below would fail.
            strings.Add("menu.language", "Język / Language");
            strings.Add("menu.connection", "Połączenie");
            strings.Add("menu.refresh", "Odśwież porty");
            strings.Add("menu.controller", "Migawka sterownika");
            strings.Add("dialog.filter", "Ustawienia JallaRex|*.wm");
            strings.Add("dialog.open", "Wczytaj ustawienia JallaRex");
            strings.Add("dialog.save", "Zapisz ustawienia JallaRex");
            strings.Add("lbl_16_04", "Odstęp musi obejmować czas zdjęć, powrotu i co najmniej 30 dodatkowych sekund.");
            strings.Add("tip.interval", "0,3–200 sekund, co 0,1 sekundy; sterowanie z komputera.");
            strings.Add("tip.step", "Odległość jest obliczana z kroku możliwego do uzyskania przez impulsy szyny.");
            strings.Add("status.ready", "Gotowy");
            strings.Add("status.connected", "Połączono");
            strings.Add("status.disconnected", "Rozłączono");
            strings.Add("status.preparing", "Przygotowanie; można zatrzymać w każdej chwili");
            strings.Add("status.running", "Wykonywanie zdjęć; czas jest szacunkowy");
            strings.Add("status.waiting", "Oczekiwanie na następny cykl");
            strings.Add("status.finished", "Szacowany koniec cyklu");
            strings.Add("status.stopping", "Zatrzymywanie");
            strings.Add("status.stopped", "Zadanie lokalne anulowano; wysłano polecenie stop");
            strings.Add("status.stop-error", "Zadanie lokalne anulowano, ale nie wysłano polecenia stop; sprawdź sterownik");
            strings.Add("status.save-error", "Nie można zapisać ustawień; sprawdź folder profilu");
            strings.Add("status.load-error", "Nie można wczytać poprzedniego profilu; użyto ustawień domyślnych");
            strings.Add("status.invalid", "Nieprawidłowe ustawienia; sprawdź długość kroku i odległość");
            strings.Add("status.marked", "Początek zapisany; przesuń do przodu i ustaw koniec");
            strings.Add("status.range", "Zapisano zakres od początku do końca");
            strings.Add("status.camera-error", "Wyzwolenie aparatu nie powiodło się; zadanie anulowano. Sprawdź okno aparatu");
            strings.Add("status.jogging", "Ruch trwa; zwolnij przycisk myszy lub wybierz Stop");
            strings.Add("error.waiting", "Czas stabilizacji musi wynosić 0,3–99 sekund.");
            strings.Add("error.shutters", "Liczba zdjęć na krok musi wynosić 1–99.");
            strings.Add("error.interval", "Odstęp między zdjęciami musi wynosić 0.3–200 sekund.");
            strings.Add("error.backlash", "Luz nawrotny musi wynosić 1–220 µm.");
            strings.Add("error.mode", "Profil zawiera nieprawidłowy tryb lub jednostkę; zachowano dotychczasowe ustawienia.");
            strings.Add("error.step", "Długość kroku poza zakresem. Minimum: 0,01 mm w trybie szybkim, 0,3 µm w trybie wolnym.");
            strings.Add("error.length", "Odległość musi być dodatnia, skończona i mieścić się w zakresie sterownika.");
            strings.Add("error.steps", "Liczba kroków musi wynosić 1–2000. Zmień długość kroku lub odległość.");
            strings.Add("error.interval-integer", "Odstęp między zdjęciami musi wynosić 0.3–200 sekund.");
            strings.Add("error.negative-end", "Koniec musi znajdować się przed początkiem w kierunku jazdy. Przesuń do przodu lub ustaw nowy początek.");
            strings.Add("error.marked-step", "Nie zmieniaj kroku ani jednostki podczas zaznaczania zakresu. Ustaw nowy początek.");
            strings.Add("error.camera-missing", "Nie znaleziono widocznego okna wybranego programu aparatu. Najpierw uruchom program.");
            strings.Add("error.camera-ambiguous", "Znaleziono kilka okien aparatu. Przenieś właściwe okno na pierwszy plan.");
            strings.Add("error.camera-focus", "Nie potwierdzono, że okno aparatu przyjmuje dane; klawisze nie zostały wysłane.");
            strings.Add("error.format", "Nieprawidłowy format profilu; zachowano dotychczasowe ustawienia.");
            strings.Add("error.failed", "Operacja nie powiodła się: ");
            strings.Add("error.communication", "Błąd komunikacji ze sterownikiem. Zadanie anulowano; sprawdź połączenie i połącz ponownie.");
            strings.Add("error.no-port", "Nie znaleziono portu szeregowego. Podłącz urządzenie i wybierz Połączenie > Odśwież porty.");
            strings.Add("error.open-port", "Nie można otworzyć wybranego portu szeregowego.");
            strings.Add("error.unit-change", "Tego kroku nie można zachować w wybranym trybie; poprzednia jednostka i krok pozostają bez zmian.");
            strings.Add("error.mark-first", "Najpierw ustaw początek i koniec.");
            // Iterates the English table and requires each key to exist in Polish with a non-blank
            // string. The as-cast turns a missing key or a non-string value into null, which
            // IsNullOrWhiteSpace treats as blank. The exception names the first key found missing.
            foreach (DictionaryEntry entry in packages["en"]) {
                if (!strings.ContainsKey(entry.Key) || string.IsNullOrWhiteSpace(strings[entry.Key] as string)) {
                    throw new ArgumentException("Missing Polish translation: " + entry.Key);
                }
            }
            // Once every English key is present in Polish, equal counts prove that Polish holds
            // nothing extra. A misspelled Polish key is caught by the loop above, through the
            // correct key it fails to supply. A surplus key alongside all the correct ones makes
            // Polish one entry larger and is caught here.
            if (strings.Count != packages["en"].Count) {
                throw new ArgumentException("Unexpected Polish translation key");
            }
        }

        /// <summary>
        /// Registers one key in all twelve languages, with values in codes order and Polish last.
        /// Every twelve-language group in this class uses it, including the calculator, device,
        /// setup and communication texts. Unlike Add, it does not reject blank values; like Add, it
        /// throws on a key that any table already holds.
        /// </summary>
        static void TriggerText(string key, params string[] values) {
            // Requires exactly codes.Length values, so the eleven values Add takes fail here.
            // Adding a language to codes therefore means appending a value to every TriggerText
            // call.
            if (values.Length != codes.Length) {
                throw new ArgumentException("Incomplete trigger translation: " + key);
            }
            for (int i = 0; i < values.Length; i++) {
                // Values are stored as given. A null entry later makes Text report the key as
                // unknown, and an empty one is returned as an empty string.
                packages[codes[i]].Add(key, values[i]);
            }
        }

        /// <summary>
        /// Linked-trigger and custom-shortcut texts, all in twelve languages through TriggerText.
        /// Their Polish values are the last argument of each call, not lines in
        /// AddPolishTranslations.
        /// </summary>
        static void AddTriggerTranslations() {
            TriggerText("menu.trigger", "关联触发", "Linked trigger", "Kameraauslösung", "Déclenchement lié",
                "Scatto collegato", "Disparo vinculado", "連動トリガー", "연동 트리거",
                "Disparo vinculado", "Gekoppeld activeren", "關聯觸發", "Wyzwalanie powiązane");
            TriggerText("menu.custom", "自定义键盘动作", "Custom keyboard action", "Eigene Tastenkombination",
                "Raccourci personnalisé", "Scorciatoia personalizzata", "Acción de teclado personalizada",
                "カスタムキー操作", "사용자 지정 키 동작", "Ação de teclado personalizada",
                "Eigen toetsencombinatie", "自訂鍵盤動作", "Własny skrót klawiaturowy");
            TriggerText("menu.configure", "设置自定义键盘动作…", "Configure custom action…", "Tastenkombination einrichten…",
                "Configurer le raccourci…", "Configura scorciatoia…", "Configurar acción…",
                "キー操作を設定…", "사용자 지정 동작 설정…", "Configurar ação…", "Toetsencombinatie instellen…",
                "設定自訂鍵盤動作…", "Ustaw własny skrót…");
            TriggerText("menu.test", "测试触发", "Test trigger", "Auslösung testen", "Tester le déclenchement",
                "Prova scatto", "Probar disparo", "トリガーをテスト", "트리거 테스트",
                "Testar disparo", "Activering testen", "測試觸發", "Test wyzwalania");
            TriggerText("trigger.preview-hint", "使用关联触发功能，必须先在需要关联的程序里关闭拍摄完成后的预览功能",
                "Before using linked trigger, turn off the preview shown after each shot in the linked application.",
                "Deaktivieren Sie vor der Kameraauslösung im verknüpften Programm die Bildvorschau nach der Aufnahme.",
                "Avant d’utiliser le déclenchement lié, désactivez l’aperçu après la prise de vue dans le logiciel associé.",
                "Prima di usare lo scatto collegato, disattiva l’anteprima dopo lo scatto nel programma collegato.",
                "Antes de usar el disparo vinculado, desactive la vista previa posterior a la captura en el programa vinculado.",
                "連動トリガーを使用する前に、連動先のソフトで撮影後のプレビューをオフにしてください。",
                "연동 트리거를 사용하려면 먼저 연동할 프로그램에서 촬영 후 미리보기를 꺼야 합니다.",
                "Antes de usar o disparo vinculado, desative a pré-visualização após a captura no programa vinculado.",
                "Schakel eerst het voorbeeld na elke opname uit in het gekoppelde programma voordat u gekoppeld activeren gebruikt.",
                "使用關聯觸發功能前，必須先在要關聯的程式中關閉拍攝完成後的預覽功能",
                "Przed użyciem wyzwalania powiązanego wyłącz w powiązanym programie podgląd zdjęcia po jego wykonaniu.");
            TriggerText("custom.title", "自定义键盘动作", "Custom keyboard action", "Eigene Tastenkombination",
                "Raccourci personnalisé", "Scorciatoia personalizzata", "Acción de teclado personalizada",
                "カスタムキー操作", "사용자 지정 키 동작", "Ação de teclado personalizada",
                "Eigen toetsencombinatie", "自訂鍵盤動作", "Własny skrót klawiaturowy");
            TriggerText("custom.target", "目标程序（进程名称，可带 .exe）", "Target application (process name, optional .exe)",
                "Zielprogramm (Prozessname, .exe optional)", "Application cible (nom du processus, .exe facultatif)",
                "Applicazione (nome processo, .exe facoltativo)", "Programa de destino (proceso, .exe opcional)",
                "対象アプリ（プロセス名、.exe は省略可）", "대상 프로그램 (프로세스 이름, .exe 생략 가능)",
                "Aplicativo de destino (processo, .exe opcional)", "Doelprogramma (procesnaam, .exe optioneel)",
                "目標程式（處理程序名稱，可含 .exe）", "Program docelowy (nazwa procesu, opcjonalnie .exe)");
            TriggerText("custom.shortcut", "点击下面输入框，再按下单键或组合键", "Click below, then press a key or shortcut",
                "Unten klicken und eine Taste oder Tastenkombination drücken", "Cliquez ci-dessous et appuyez sur une touche ou un raccourci",
                "Fai clic sotto e premi un tasto o una combinazione", "Haga clic debajo y pulse una tecla o combinación",
                "下の欄をクリックし、単独キーまたは組み合わせを押してください", "아래 칸을 클릭한 후 단일 키 또는 키 조합을 누르세요",
                "Clique abaixo e pressione uma tecla ou combinação", "Klik hieronder en druk op een toets of toetsencombinatie",
                "點選下方輸入框，再按下單鍵或組合鍵", "Kliknij poniżej i naciśnij klawisz lub skrót");
            // The key names in these hints are localized: French writes Échap and Maj, Spanish
            // Mayús, Italian Maiusc. error.custom-invalid restates the excluded keys, so the two
            // texts should be edited together in each language.
            TriggerText("custom.hint",
                "支持 F1–F12 及其他单个按键（Win、Esc 除外），也支持 Ctrl/Alt/Shift 组合键。触发时会切换到目标程序，请先打开该程序。",
                "Use F1–F12 or any single key except Win and Esc; Ctrl/Alt/Shift combinations also work. Open the target app first; triggering brings it to the foreground.",
                "F1–F12 und einzelne Tasten außer Win und Esc sowie Kombinationen mit Ctrl/Alt/Shift. Zielprogramm vorher öffnen; es wird zur Auslösung aktiviert.",
                "F1–F12 et toute touche seule sauf Win et Échap, ou combinaisons Ctrl/Alt/Maj. Ouvrez l’application cible ; le déclenchement la place au premier plan.",
                "F1–F12 e tasti singoli tranne Win ed Esc, anche combinazioni Ctrl/Alt/Maiusc. Apri prima l’applicazione; lo scatto la porta in primo piano.",
                "F1–F12 y teclas individuales excepto Win y Esc; también combinaciones Ctrl/Alt/Mayús. Abra el programa; el disparo lo trae al frente.",
                "F1～F12 と Win・Esc 以外の単独キー、Ctrl/Alt/Shift の組み合わせに対応。対象アプリを先に起動してください。実行時に最前面へ切り替えます。",
                "F1–F12 및 Win, Esc를 제외한 단일 키와 Ctrl/Alt/Shift 조합을 지원합니다. 대상 프로그램을 먼저 여세요. 실행 시 맨 앞으로 가져옵니다.",
                "F1–F12 e teclas individuais, exceto Win e Esc; combinações Ctrl/Alt/Shift também funcionam. Abra o aplicativo; o disparo o traz para a frente.",
                "F1–F12 en losse toetsen behalve Win en Esc; ook Ctrl/Alt/Shift-combinaties. Open het doelprogramma; activeren brengt het naar voren.",
                "支援 F1–F12 及其他單個按鍵（Win、Esc 除外），也支援 Ctrl/Alt/Shift 組合鍵。觸發時會切換到目標程式，請先開啟該程式。",
                "F1–F12 i pojedyncze klawisze oprócz Win i Esc oraz kombinacje Ctrl/Alt/Shift. Otwórz program docelowy; wyzwolenie przeniesie go na pierwszy plan.");
            TriggerText("custom.save", "保存并启用", "Save and enable", "Speichern und aktivieren", "Enregistrer et activer",
                "Salva e attiva", "Guardar y activar", "保存して有効化", "저장 및 활성화",
                "Salvar e ativar", "Opslaan en inschakelen", "儲存並啟用", "Zapisz i włącz");
            TriggerText("custom.cancel", "取消", "Cancel", "Abbrechen", "Annuler", "Annulla", "Cancelar", "キャンセル", "취소",
                "Cancelar", "Annuleren", "取消", "Anuluj");
            // Although this key has the error prefix, it goes through TriggerText, so its Polish
            // text is the last value here. Listing it again in AddPolishTranslations would add a
            // key that English lacks at that point and fail the count check.
            TriggerText("error.custom-invalid",
                "请填写有效的目标进程名称，并设置单键或组合键（Win、Esc 除外）。",
                "Enter a valid target process name and a key or shortcut, excluding Win and Esc.",
                "Gültigen Prozessnamen und eine Taste oder Tastenkombination außer Win und Esc eingeben.",
                "Saisissez un processus valide et une touche ou un raccourci, sauf Win et Échap.",
                "Inserisci un processo valido e un tasto o una combinazione, tranne Win ed Esc.",
                "Introduzca un proceso válido y una tecla o combinación, excepto Win y Esc.",
                "有効なプロセス名と単独キーまたは組み合わせを設定してください（Win・Esc は不可）。",
                "올바른 프로세스 이름과 단일 키 또는 키 조합을 설정하세요. Win과 Esc는 제외됩니다.",
                "Insira um processo válido e uma tecla ou combinação, exceto Win e Esc.",
                "Voer een geldige procesnaam en een toets of toetsencombinatie in, behalve Win en Esc.",
                "請填寫有效的處理程序名稱，並設定單鍵或組合鍵（Win、Esc 除外）。",
                "Podaj prawidłową nazwę procesu i klawisz lub skrót, z wyjątkiem Win i Esc.");
            TriggerText("error.custom-missing", "请先设置自定义键盘动作。", "Configure a custom action first.",
                "Zuerst eine Tastenkombination einrichten.", "Configurez d’abord le raccourci.", "Configura prima la scorciatoia.",
                "Configure primero la acción.", "先にカスタムキー操作を設定してください。", "사용자 지정 동작을 먼저 설정하세요.",
                "Configure a ação primeiro.", "Stel eerst een toetsencombinatie in.", "請先設定自訂鍵盤動作。",
                "Najpierw ustaw własny skrót.");
            TriggerText("trigger.test-ok", "键盘动作已发送到目标程序", "Keyboard action sent to the target application",
                "Tastenkombination an Zielprogramm gesendet", "Raccourci envoyé à l’application cible", "Scorciatoia inviata all’applicazione",
                "Acción enviada al programa de destino", "対象アプリへキー操作を送信しました", "대상 프로그램에 키 동작을 전송했습니다",
                "Ação enviada ao aplicativo de destino", "Toetsencombinatie naar doelprogramma verzonden",
                "鍵盤動作已傳送至目標程式", "Wysłano skrót do programu docelowego");
        }

        /// <summary>
        /// Device-discovery texts in twelve languages. device.name, device.probe-note and
        /// device.removed embed the program's name, written the same way in every language.
        /// </summary>
        static void AddDeviceTranslations() {
            TriggerText("device.label", "设备", "Device", "Gerät", "Appareil", "Dispositivo", "Dispositivo",
                "デバイス", "장치", "Dispositivo", "Apparaat", "裝置", "Urządzenie");
            TriggerText("device.name", "JallaRex设备", "JallaRex device", "JallaRex-Gerät", "Appareil JallaRex",
                "Dispositivo JallaRex", "Dispositivo JallaRex", "JallaRexデバイス", "JallaRex 장치",
                "Dispositivo JallaRex", "JallaRex-apparaat", "JallaRex裝置", "Urządzenie JallaRex");
            TriggerText("device.none", "未发现设备", "No device found", "Kein Gerät gefunden", "Aucun appareil",
                "Nessun dispositivo", "Sin dispositivo", "デバイス未検出", "장치 없음", "Nenhum dispositivo",
                "Geen apparaat", "未發現裝置", "Nie znaleziono urządzenia");
            TriggerText("device.scanning", "正在识别…", "Identifying…", "Geräteerkennung…", "Identification…",
                "Identificazione…", "Identificando…", "識別中…", "식별 중…", "Identificando…", "Identificeren…",
                "正在識別…", "Identyfikowanie…");
            TriggerText("device.refresh", "重新识别设备", "Identify devices again", "Geräte erneut erkennen",
                "Identifier les appareils", "Identifica dispositivi", "Identificar dispositivos", "デバイスを再識別",
                "장치 다시 식별", "Identificar dispositivos", "Apparaten herkennen", "重新識別裝置", "Wykryj urządzenia ponownie");
            // The hint states a probe move of about 0.3 µm, the same figure as the minimum step in
            // calc.applyNote. It is text only and is not derived from any value here.
            TriggerText("device.hint",
                "连接 USB 后自动以一次约 0.3 微米步进识别设备。无返回时可从连接菜单重新识别。",
                "USB identification uses one step of about 0.3 µm. Use the connection menu to retry.",
                "Die USB-Erkennung bewegt einmal um ca. 0,3 µm. Erneut versuchen über das Verbindungsmenü.",
                "L’identification USB utilise un déplacement d’environ 0,3 µm. Réessayez depuis Connexion.",
                "Il riconoscimento USB usa un passo di circa 0,3 µm. Riprova dal menu Connessione.",
                "La identificación USB usa un paso de unos 0,3 µm. Reintente desde Conexión.",
                "USB識別では約0.3 µmの移動を1回行います。接続メニューから再識別できます。",
                "USB 식별 시 약 0.3 µm를 한 번 이동합니다. 연결 메뉴에서 다시 시도하세요.",
                "A identificação USB usa um passo de cerca de 0,3 µm. Repita pelo menu Conexão.",
                "USB-herkenning gebruikt één stap van circa 0,3 µm. Probeer opnieuw via Verbinding.",
                "連接 USB 後自動以一次約 0.3 微米步進識別裝置。可從連接選單重試。",
                "Identyfikacja USB wykonuje jeden krok około 0,3 µm. Ponów w menu Połączenie.");
            TriggerText("device.probe-note", "已收到 JallaRex 微步运动完成反馈",
                "JallaRex probe movement completed", "JallaRex-Prüfbewegung abgeschlossen", "Déplacement de vérification JallaRex terminé",
                "Movimento di verifica JallaRex completato", "Movimiento de verificación JallaRex completado",
                "JallaRex確認移動の完了応答を受信しました", "JallaRex 확인 이동 완료 응답 수신됨",
                "Movimento de verificação JallaRex concluído", "JallaRex-controlebeweging voltooid",
                "已收到 JallaRex 微步運動完成回饋", "Odebrano potwierdzenie ruchu kontrolnego JallaRex");
            TriggerText("device.removed", "JallaRex设备已拔出，当前任务已取消",
                "JallaRex device removed; task cancelled", "JallaRex-Gerät entfernt; Aufgabe abgebrochen",
                "Appareil JallaRex débranché ; tâche annulée", "Dispositivo JallaRex rimosso; attività annullata",
                "Dispositivo JallaRex desconectado; tarea cancelada", "JallaRexデバイスが取り外され、処理を取り消しました",
                "JallaRex 장치 분리됨; 작업 취소됨", "Dispositivo JallaRex removido; tarefa cancelada",
                "JallaRex-apparaat verwijderd; taak geannuleerd", "JallaRex裝置已拔除，目前工作已取消",
                "Odłączono urządzenie JallaRex; zadanie anulowane");
            TriggerText("device.scan-error", "无法读取 USB 设备，请从连接菜单重试", "Cannot list USB devices; retry from Connection",
                "USB-Geräte nicht lesbar; über Verbindung erneut versuchen", "Lecture USB impossible ; réessayez depuis Connexion",
                "Impossibile leggere i dispositivi USB; riprova da Connessione", "No se pueden leer los dispositivos USB; reintente desde Conexión",
                "USBデバイスを取得できません。接続メニューから再試行してください", "USB 장치를 읽을 수 없습니다. 연결 메뉴에서 재시도하세요",
                "Não foi possível listar USB; repita em Conexão", "USB-lijst niet beschikbaar; probeer opnieuw via Verbinding",
                "無法讀取 USB 裝置，請從連接選單重試", "Nie można odczytać urządzeń USB; ponów w menu Połączenie");
        }

        /// <summary>
        /// Number of supported languages. Valid indices run from 0 to Count − 1, and Code,
        /// NativeName and Text map anything outside that range to English.
        /// </summary>
        public static int Count { get { return codes.Length; } }
        /// <summary>
        /// Out-of-range indices do not throw: ValidIndex turns them into 1, so Code(-1) and
        /// Code(12) both return "en".
        /// </summary>
        public static string Code(int index) { return codes[ValidIndex(index)]; }
        /// <summary>
        /// Uses the same fallback as Code, so an invalid index yields "English". The name is
        /// returned as written in its own language, not in the current interface language.
        /// </summary>
        public static string NativeName(int index) { return names[ValidIndex(index)]; }
        /// <summary>
        /// Walks the given culture and then each parent in turn, returning the index of the first
        /// supported name. For example, de-AT fails on its own name, then its parent de returns 2.
        /// A chain with no supported name, such as sv-SE, falls through to 1 (English), and so does
        /// a null culture.
        /// </summary>
        internal static int FromDisplayCulture(CultureInfo culture) {
            // The empty-name test is what ends the walk. The invariant culture has an empty Name
            // and is its own Parent, so without this test a chain that reached it would loop
            // forever.
            for (CultureInfo current = culture; current != null && current.Name.Length != 0; current = current.Parent) {
                // zh-Hans and the older zh-CHS are not entries in codes, so they are mapped to the
                // Simplified Chinese index explicitly, before the general match is tried.
                if (string.Equals(current.Name, "zh-Hans", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(current.Name, "zh-CHS", StringComparison.OrdinalIgnoreCase)) return 0;
                // zh-Hant would also match codes[10] in the loop below; the explicit test is
                // needed for the older zh-CHT name, which is not in codes.
                if (string.Equals(current.Name, "zh-Hant", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(current.Name, "zh-CHT", StringComparison.OrdinalIgnoreCase)) return 10;
                // The comparison covers the whole name and ignores case. zh matches index 0, but a
                // regional name like pt-BR only matches once the walk reaches its parent pt.
                for (int index = 0; index < codes.Length; index++) {
                    if (string.Equals(codes[index], current.Name, StringComparison.OrdinalIgnoreCase)) return index;
                }
            }
            // English is the default when no culture in the chain is supported.
            return 1;
        }
        /// <summary>
        /// Maps one code string to an index without walking parent cultures, so only exact matches
        /// and the four listed Chinese aliases succeed. pt gives 8, but pt-BR, zh-SG and any
        /// unknown or null code give 1 (English). Static string.Equals returns false for null
        /// instead of throwing, which is how a null code reaches that fallback.
        /// </summary>
        public static int IndexOf(string code) {
            // Mainland Chinese Windows reports zh-CN for Simplified Chinese.
            if (string.Equals(code, "zh-CN", StringComparison.OrdinalIgnoreCase)
                || string.Equals(code, "zh-Hans", StringComparison.OrdinalIgnoreCase)) return 0;
            // These two regional aliases are not entries in codes, so they are mapped here;
            // zh-Hant itself is found by the loop below.
            if (string.Equals(code, "zh-TW", StringComparison.OrdinalIgnoreCase)
                || string.Equals(code, "zh-HK", StringComparison.OrdinalIgnoreCase)) return 10;
            // The match ignores case, so "EN" or "ZH-HANT" find their entries.
            for (int i = 0; i < codes.Length; i++) {
                if (string.Equals(codes[i], code, StringComparison.OrdinalIgnoreCase)) return i;
            }
            // Unknown codes fall back to English instead of throwing, so GetPackage always finds a
            // table.
            return 1;
        }
        /// <summary>
        /// Invalid indices are not clamped to the nearest end. Any index below 0, or at or above
        /// codes.Length, becomes 1, the English entry, so 15 maps to 1, not 11.
        /// </summary>
        static int ValidIndex(int index) {
            return index < 0 || index >= codes.Length ? 1 : index;
        }
        /// <summary>
        /// Resolves the code through IndexOf and back through Code, so aliases and odd letter case
        /// land on a canonical table. "ZH-TW" yields a copy of the zh-Hant table, and an unknown
        /// code a copy of the English one. Hashtable.Clone makes a shallow copy, so callers may
        /// add, remove or replace entries without touching the shared tables. The string values
        /// themselves are shared, and strings are immutable.
        /// </summary>
        public static Hashtable GetPackage(string code) {
            return (Hashtable)packages[Code(IndexOf(code))].Clone();
        }
        /// <summary>
        /// Looks the key up in one language's table, with an invalid index falling back to English.
        /// There is no fallback to English text for a missing key. Every key the constructor
        /// registers ends up in all twelve tables, so a miss means the key was never registered,
        /// and it surfaces as KeyNotFoundException naming the key. A null key makes the Hashtable
        /// indexer throw ArgumentNullException instead.
        /// </summary>
        public static string Text(int index, string key) {
            // The as-cast yields null both for an absent key and for a stored null value, so both
            // cases are reported as unknown text.
            string value = packages[Code(index)][key] as string;
            if (value == null) throw new KeyNotFoundException("Unknown UI text: " + key);
            return value;
        }

        /// <summary>
        /// Endpoint and busy-device texts in twelve languages. status.compensating and the btn_goto
        /// keys share prefixes with keys registered through Add. Because they use TriggerText,
        /// their Polish values are the last arguments here, not lines in AddPolishTranslations.
        /// </summary>
        static void AddEndpointTranslations() {
            TriggerText("status.compensating", "正在补偿回程差…", "Compensating backlash…", "Umkehrspiel wird ausgeglichen…", "Compensation du jeu…", "Compensazione del gioco…", "Compensando la holgura…", "バックラッシュ補正中…", "백래시 보정 중…", "Compensando a folga…", "Speling compenseren…", "正在補償回程差…", "Kompensacja luzu…");
            TriggerText("endpoint.reset-start", "重设起点", "Reset Start", "Start neu setzen", "Redéfinir le début", "Reimposta inizio", "Redefinir inicio", "始点を再設定", "시작점 재설정", "Redefinir início", "Begin opnieuw instellen", "重設起點", "Ustaw początek ponownie");
            TriggerText("btn_goto_start", "去起点", "Go to Start", "Zum Start", "Aller au début", "Vai all’inizio", "Ir al inicio", "始点へ移動", "시작점으로 이동", "Ir ao início", "Naar begin", "去起點", "Do początku");
            TriggerText("btn_goto_end", "去终点", "Go to End", "Zum Ende", "Aller à la fin", "Vai alla fine", "Ir al final", "終点へ移動", "끝점으로 이동", "Ir ao fim", "Naar einde", "去終點", "Do końca");
            TriggerText("device.busy", "已占用", "In use", "Belegt", "Occupé", "In uso", "En uso", "使用中", "사용 중", "Em uso", "In gebruik", "已佔用", "Zajęte");
            // Both this and device.busy-error refer to another JallaRex window. Keep the product
            // name unchanged in every language.
            TriggerText("error.camera-busy", "另一个 JallaRex 窗口正在触发相机，等待超时。请检查相机关联设置。",
                "Another JallaRex window is triggering a camera; waiting timed out. Check the linked trigger settings.",
                "Zeitüberschreitung: Ein anderes JallaRex-Fenster löst eine Kamera aus. Auslöseeinstellungen prüfen.",
                "Délai dépassé : un autre écran JallaRex déclenche un appareil. Vérifiez le déclenchement lié.",
                "Attesa scaduta: un’altra finestra JallaRex sta scattando. Controlla il trigger collegato.",
                "Tiempo agotado: otra ventana de JallaRex dispara una cámara. Revise el disparo vinculado.",
                "別のJallaRexウィンドウのカメラ操作待ちがタイムアウトしました。連動設定を確認してください。",
                "다른 JallaRex 창의 카메라 동작 대기 시간이 초과되었습니다. 연동 설정을 확인하세요.",
                "Tempo esgotado: outra janela do JallaRex está disparando. Verifique o disparo vinculado.",
                "Wachttijd verlopen: een ander JallaRex-venster bedient een camera. Controleer de gekoppelde trigger.",
                "另一個 JallaRex 視窗正在觸發相機，等待逾時。請檢查相機關聯設定。",
                "Przekroczono czas oczekiwania na inne okno JallaRex wyzwalające aparat. Sprawdź ustawienia wyzwalania.");
            TriggerText("device.busy-error", "该设备正被另一个 JallaRex 窗口使用。请先在那个窗口断开连接，再选择此设备。",
                "Another JallaRex window is using this device. Disconnect it there before selecting it here.",
                "Ein anderes JallaRex-Fenster verwendet dieses Gerät. Trennen Sie dort zuerst die Verbindung.",
                "Un autre écran JallaRex utilise cet appareil. Déconnectez-le dans cet écran d’abord.",
                "Un’altra finestra JallaRex usa questo dispositivo. Disconnettilo prima in quella finestra.",
                "Otra ventana de JallaRex usa este dispositivo. Desconéctelo allí primero.",
                "別のJallaRexウィンドウで使用中です。先にその接続を解除してください。",
                "다른 JallaRex 창에서 사용 중입니다. 해당 창에서 먼저 연결을 해제하세요.",
                "Outra janela do JallaRex está usando este dispositivo. Desconecte-o nessa janela primeiro.",
                "Een ander JallaRex-venster gebruikt dit apparaat. Verbreek daar eerst de verbinding.",
                "此裝置正被另一個 JallaRex 視窗使用。請先在該視窗中斷連線。",
                "Inne okno JallaRex używa tego urządzenia. Najpierw rozłącz je w tamtym oknie.");
        }

        /// <summary>
        /// Manual-step texts in twelve languages. Every value of these keys contains one {0} slot,
        /// except manual.multiplier and manual.invalid-tip, which contain none. The slot's position
        /// differs by language.
        /// </summary>
        static void AddManualStepTranslations() {
            TriggerText("manual.multiplier", "步长倍数：", "Step multiplier:", "Schrittfaktor:", "Multiplicateur du pas :", "Moltiplicatore:", "Multiplicador:", "移動倍率：", "이동 배수:", "Multiplicador:", "Stapfactor:", "步長倍數：", "Mnożnik kroku:");
            // one-option and many-option are separate keys, so languages with plural forms can
            // word them differently. In Simplified and Traditional Chinese, French, Japanese and
            // Korean the two texts are identical.
            TriggerText("manual.one-option", "{0}步", "{0} step", "{0} Schritt", "{0} pas", "{0} passo", "{0} paso", "{0}ステップ", "{0}스텝", "{0} passo", "{0} stap", "{0}步", "{0} krok");
            TriggerText("manual.many-option", "{0}步", "{0} steps", "{0} Schritte", "{0} pas", "{0} passi", "{0} pasos", "{0}ステップ", "{0}스텝", "{0} passos", "{0} stappen", "{0}步", "{0} kroków");
            TriggerText("manual.back-many", "后退{0}步", "Move Back {0} Steps", "{0} Schritte zurück", "Reculer de {0} pas", "Indietro di {0} passi", "Retroceder {0} pasos", "{0}ステップ後退", "{0}스텝 뒤로", "Recuar {0} passos", "{0} stappen terug", "後退{0}步", "Cofnij o {0} kroków");
            TriggerText("manual.forward-many", "前进{0}步", "Move Forward {0} Steps", "{0} Schritte vor", "Avancer de {0} pas", "Avanti di {0} passi", "Avanzar {0} pasos", "{0}ステップ前進", "{0}스텝 앞으로", "Avançar {0} passos", "{0} stappen vooruit", "前進{0}步", "Przesuń o {0} kroków");
            // The {0} slot sits mid-sentence in most languages and before the verb in Japanese and
            // Korean, so a translation may move it within the sentence.
            TriggerText("manual.back-tip", "提醒：本次将后退 {0}。", "This move will go back {0}.", "Diese Bewegung fährt {0} zurück.", "Ce déplacement reculera de {0}.", "Questo movimento arretra di {0}.", "Este movimiento retrocederá {0}.", "今回は {0} 後退します。", "이번 이동은 {0} 뒤로 이동합니다.", "Este movimento recuará {0}.", "Deze beweging gaat {0} terug.", "提醒：本次將後退 {0}。", "Ten ruch cofnie o {0}.");
            TriggerText("manual.forward-tip", "提醒：本次将前进 {0}。", "This move will go forward {0}.", "Diese Bewegung fährt {0} vor.", "Ce déplacement avancera de {0}.", "Questo movimento avanza di {0}.", "Este movimiento avanzará {0}.", "今回は {0} 前進します。", "이번 이동은 {0} 앞으로 이동합니다.", "Este movimento avançará {0}.", "Deze beweging gaat {0} vooruit.", "提醒：本次將前進 {0}。", "Ten ruch przesunie do przodu o {0}.");
            TriggerText("manual.invalid-tip", "请输入有效步长后查看实际移动距离。", "Enter a valid step length to see the move distance.", "Gültige Schrittweite eingeben, um die Strecke zu sehen.", "Saisissez un pas valide pour voir la distance.", "Inserisci un passo valido per vedere la distanza.", "Introduzca un paso válido para ver la distancia.", "有効なステップ幅を入力すると移動距離を表示します。", "유효한 스텝 길이를 입력하면 이동 거리가 표시됩니다.", "Introduza um passo válido para ver a distância.", "Voer een geldige staplengte in om de afstand te zien.", "請輸入有效步長後查看實際移動距離。", "Podaj prawidłowy krok, aby zobaczyć odległość.");
        }

        /// <summary>
        /// Settings-menu texts in twelve languages, including the final wording of menu.language.
        /// This group must run after AddPolishTranslations, because of the removal below.
        /// </summary>
        static void AddSettingsMenuTranslations() {
            TriggerText("menu.motion-shortcuts", "运动快捷键", "Movement shortcuts", "Tastenkürzel für Bewegungen", "Raccourcis de déplacement", "Scorciatoie di movimento", "Atajos de movimiento", "移動ショートカット", "이동 단축키", "Atalhos de movimento", "Sneltoetsen voor beweging", "運動快捷鍵", "Skróty ruchu");
            TriggerText("motion-shortcuts.enable", "启用", "Enable", "Aktivieren", "Activer", "Attiva", "Activar", "有効", "사용", "Ativar", "Inschakelen", "啟用", "Włącz");
            TriggerText("menu.settings", "设置", "Settings", "Einstellungen", "Paramètres", "Impostazioni", "Ajustes", "設定", "설정", "Definições", "Instellingen", "設定", "Ustawienia");
            // menu.language already exists in every table, through Add and the Polish fill, and
            // Hashtable.Add would throw on it. It is therefore removed from all twelve tables
            // first; Hashtable.Remove does nothing when a key is absent. The next call then writes
            // the replacement text.
            foreach (string code in codes) packages[code].Remove("menu.language");
            TriggerText("menu.language", "语言设置", "Language settings", "Spracheinstellungen", "Langue", "Lingua", "Idioma", "言語設定", "언어 설정", "Idioma", "Taalinstellingen", "語言設定", "Ustawienia języka");
            TriggerText("menu.direction", "方向设定", "Direction", "Bewegungsrichtung", "Sens de déplacement", "Direzione", "Sentido de movimiento", "移動方向", "이동 방향", "Sentido do movimento", "Bewegingsrichting", "方向設定", "Kierunek ruchu");
            TriggerText("direction.forward", "正向（默认）", "Normal (default)", "Normal (Standard)", "Normal (par défaut)", "Normale (predefinito)", "Normal (predeterminado)", "正方向（既定）", "정방향(기본값)", "Normal (predefinido)", "Normaal (standaard)", "正向（預設）", "Normalny (domyślny)");
            TriggerText("direction.reverse", "反向", "Reverse", "Umgekehrt", "Inversé", "Inversa", "Inverso", "逆方向", "역방향", "Inverso", "Omgekeerd", "反向", "Odwrócony");
            TriggerText("menu.auto-backlash", "自动补偿回程差", "Automatic backlash compensation", "Automatischer Spielausgleich", "Compensation automatique du jeu", "Compensazione automatica del gioco", "Compensación automática de holgura", "自動バックラッシュ補正", "자동 백래시 보정", "Compensação automática de folga", "Automatische spelingcompensatie", "自動補償回程差", "Automatyczna kompensacja luzu");
            TriggerText("auto-backlash.on", "开启", "On", "Ein", "Activée", "Attiva", "Activada", "オン", "켜기", "Ativada", "Aan", "開啟", "Włączona");
            TriggerText("auto-backlash.off", "关闭", "Off", "Aus", "Désactivée", "Disattiva", "Desactivada", "オフ", "끄기", "Desativada", "Uit", "關閉", "Wyłączona");
            TriggerText("direction.changed", "运行方向：{0}", "Movement direction: {0}", "Bewegungsrichtung: {0}", "Sens de déplacement : {0}", "Direzione di movimento: {0}", "Sentido de movimiento: {0}", "移動方向：{0}", "이동 방향: {0}", "Sentido do movimento: {0}", "Bewegingsrichting: {0}", "運行方向：{0}", "Kierunek ruchu: {0}");
            TriggerText("direction.remark", "方向已更改，请重新设定起点和终点。", "Direction changed. Set the start and end points again.", "Richtung geändert. Start- und Endpunkt erneut setzen.", "Sens modifié. Définissez à nouveau les points de début et de fin.", "Direzione modificata. Imposta di nuovo i punti iniziale e finale.", "Sentido cambiado. Vuelva a fijar los puntos de inicio y fin.", "方向を変更しました。始点と終点を設定し直してください。", "방향이 변경되었습니다. 시작점과 끝점을 다시 설정하세요.", "Sentido alterado. Defina novamente os pontos de início e fim.", "Richting gewijzigd. Stel het begin- en eindpunt opnieuw in.", "方向已變更，請重新設定起點和終點。", "Zmieniono kierunek. Ustaw ponownie punkt początkowy i końcowy.");
        }

        /// <summary>
        /// Saved-settings texts in twelve languages. The 1–60 character limit and the limit of 100
        /// sets appear only as literals inside setup.invalid and setup.limit. Nothing here reads
        /// them from code, so a changed limit has to be typed into all twelve values of the
        /// affected key.
        /// </summary>
        static void AddSetupTranslations() {
            TriggerText("setup.save", "保存步长设置", "Save step settings", "Schritteinstellungen speichern", "Enregistrer les réglages de pas", "Salva impostazioni del passo", "Guardar ajustes de paso", "ステップ設定を保存", "스텝 설정 저장", "Guardar definições do passo", "Stapinstellingen opslaan", "儲存步長設定", "Zapisz ustawienia kroku");
            TriggerText("setup.load", "加载步长设置", "Load step settings", "Schritteinstellungen laden", "Charger les réglages de pas", "Carica impostazioni del passo", "Cargar ajustes de paso", "ステップ設定を読み込む", "스텝 설정 불러오기", "Carregar definições do passo", "Stapinstellingen laden", "載入步長設定", "Wczytaj ustawienia kroku");
            TriggerText("setup.name", "设置方案名称", "Settings name", "Name der Einstellungen", "Nom des réglages", "Nome delle impostazioni", "Nombre de los ajustes", "設定名", "설정 이름", "Nome das definições", "Naam van instellingen", "設定方案名稱", "Nazwa ustawień");
            TriggerText("setup.default", "默认设置", "Default settings", "Standardeinstellungen", "Réglages par défaut", "Impostazioni predefinite", "Ajustes predeterminados", "既定の設定", "기본 설정", "Definições padrão", "Standaardinstellingen", "預設設定", "Ustawienia domyślne");
            TriggerText("setup.empty", "暂无已保存设置", "No saved settings", "Keine gespeicherten Einstellungen", "Aucun réglage enregistré", "Nessuna impostazione salvata", "No hay ajustes guardados", "保存された設定はありません", "저장된 설정 없음", "Nenhuma definição guardada", "Geen opgeslagen instellingen", "尚無已儲存設定", "Brak zapisanych ustawień");
            TriggerText("setup.hint", "设置保存在本机。输入新名称可新增方案，选择已有名称可覆盖保存。", "Settings are stored on this computer. Enter a new name to add a set, or choose an existing name to replace it.", "Die Einstellungen werden auf diesem Computer gespeichert. Ein neuer Name legt einen Eintrag an; ein vorhandener Name ersetzt ihn.", "Les réglages sont conservés sur cet ordinateur. Un nouveau nom crée un ensemble ; un nom existant le remplace.", "Le impostazioni vengono salvate su questo computer. Un nuovo nome crea un insieme; un nome esistente lo sostituisce.", "Los ajustes se guardan en este ordenador. Un nombre nuevo crea un conjunto; uno existente lo reemplaza.", "設定はこのパソコンに保存されます。新しい名前で追加し、既存の名前を選ぶと上書きします。", "설정은 이 컴퓨터에 저장됩니다. 새 이름은 새 설정을 만들고, 기존 이름은 덮어씁니다.", "As definições são guardadas neste computador. Um nome novo cria um conjunto; um nome existente substitui-o.", "Instellingen worden op deze computer opgeslagen. Een nieuwe naam voegt een set toe; een bestaande naam vervangt deze.", "設定儲存在本機。輸入新名稱可新增方案，選擇已有名稱可覆寫儲存。", "Ustawienia są zapisywane na tym komputerze. Nowa nazwa tworzy zestaw, a istniejąca go zastępuje.");
            TriggerText("setup.invalid", "请输入 1–60 个字符的有效名称。", "Enter a valid name of 1–60 characters.", "Geben Sie einen gültigen Namen mit 1–60 Zeichen ein.", "Saisissez un nom valide de 1 à 60 caractères.", "Inserisci un nome valido di 1–60 caratteri.", "Introduzca un nombre válido de 1–60 caracteres.", "有効な名前を1～60文字で入力してください。", "유효한 이름을 1~60자로 입력하세요.", "Introduza um nome válido com 1–60 caracteres.", "Voer een geldige naam van 1–60 tekens in.", "請輸入 1–60 個字元的有效名稱。", "Wpisz poprawną nazwę o długości 1–60 znaków.");
            TriggerText("setup.saved", "已保存设置：{0}", "Settings saved: {0}", "Einstellungen gespeichert: {0}", "Réglages enregistrés : {0}", "Impostazioni salvate: {0}", "Ajustes guardados: {0}", "設定を保存しました：{0}", "설정 저장됨: {0}", "Definições guardadas: {0}", "Instellingen opgeslagen: {0}", "已儲存設定：{0}", "Zapisano ustawienia: {0}");
            TriggerText("setup.loaded", "已加载设置：{0}", "Settings loaded: {0}", "Einstellungen geladen: {0}", "Réglages chargés : {0}", "Impostazioni caricate: {0}", "Ajustes cargados: {0}", "設定を読み込みました：{0}", "설정 불러옴: {0}", "Definições carregadas: {0}", "Instellingen geladen: {0}", "已載入設定：{0}", "Wczytano ustawienia: {0}");
            TriggerText("setup.limit", "最多保存 100 个方案，请选择已有名称覆盖保存。", "Up to 100 sets can be saved. Choose an existing name to replace one.", "Bis zu 100 Einträge sind möglich. Wählen Sie einen vorhandenen Namen zum Ersetzen.", "Vous pouvez enregistrer 100 ensembles. Choisissez un nom existant pour le remplacer.", "Puoi salvare fino a 100 insiemi. Scegli un nome esistente da sostituire.", "Puede guardar hasta 100 conjuntos. Elija un nombre existente para reemplazarlo.", "最大100件まで保存できます。既存の名前を選んで上書きしてください。", "최대 100개까지 저장할 수 있습니다. 기존 이름을 선택해 덮어쓰세요.", "Pode guardar até 100 conjuntos. Escolha um nome existente para substituir.", "U kunt maximaal 100 sets opslaan. Kies een bestaande naam om deze te vervangen.", "最多儲存 100 個方案，請選擇已有名稱覆寫儲存。", "Można zapisać do 100 zestawów. Wybierz istniejącą nazwę, aby zastąpić zestaw.");
        }

        /// <summary>
        /// Registers a key with only three distinct texts: zh gets the Simplified Chinese text,
        /// zh-Hant the Traditional one, and each of the other ten languages, Polish included, the
        /// English text. It assigns through the Hashtable indexer, so unlike Add and TriggerText it
        /// silently replaces an existing value and never throws on a repeated key. It performs no
        /// blank check either.
        /// </summary>
        static void MouseText(string key, string chinese, string english, string traditional) {
            // Comparing with == is exact and case-sensitive. That works because code always comes
            // straight from the codes array. For mouse.title, for instance, the German table ends
            // up holding "Virtual mouse".
            foreach (string code in codes) packages[code][key] = code == "zh" ? chinese : code == "zh-Hant" ? traditional : english;
        }

        /// <summary>
        /// Virtual-mouse texts, all through MouseText. These keys have their own wording only in
        /// Simplified Chinese, Traditional Chinese and English; every other language shows the
        /// English text.
        /// </summary>
        static void AddVirtualMouseTranslations() {
            MouseText("mouse.title", "虚拟鼠标", "Virtual mouse", "虛擬滑鼠");
            MouseText("mouse.configure", "定位虚拟鼠标…", "Locate virtual mouse…", "定位虛擬滑鼠…");
            // Each of the three versions of the help text quotes, word for word, the labels stored
            // under mouse.locate, mouse.test and mouse.use in the same language. mouse.choose
            // below quotes the first of them as well. Renaming one of those labels means updating
            // these sentences in the same language.
            MouseText("mouse.help",
                "需要先定位目标程序的拍摄按钮。点击“3秒后定位”，在倒计时内将鼠标移到按钮上，不要点击。定位后每次快门动作会点击这个目标。定位完成后，先点击“测试点击”。成功后再点“启用此位置”",
                "Select ‘Locate in 3s’, then point at the capture button in the other app without clicking. Each shutter will click this target. After locating it, select ‘Test click’. If successful, select ‘Use target’.",
                "請先定位目標程式的拍攝按鈕。點選「3秒後定位」，倒數期間將滑鼠移至按鈕上，不要點擊。定位後每次快門動作會點擊此目標。定位完成後，先點選「測試點擊」。成功後再點「啟用此位置」");
            MouseText("mouse.choose", "请点击“3秒后定位”，然后把鼠标移到目标按钮上。", "Select ‘Locate in 3s’, then point at the target button.", "請點選「3秒後定位」，再將滑鼠移至目標按鈕。");
            MouseText("mouse.limit", "支持后台的软件可被其他窗口遮挡，无需置顶。请勿最小化；目标重启、界面布局变化或 JallaRex 重启后请重新定位。",
                "Compatible apps may remain behind other windows. Do not minimize. Locate again after restarting either app or changing the target layout.",
                "支援背景操作的程式可被其他視窗遮擋，無需置頂。請勿最小化；目標重啟、介面布局改變或 JallaRex 重啟後請重新定位。");
            // Four short keys registered on one line; each call is independent. Their texts are
            // the labels quoted inside mouse.help and mouse.choose.
            MouseText("mouse.locate", "3秒后定位", "Locate in 3s", "3秒後定位"); MouseText("mouse.test", "测试点击", "Test click", "測試點擊"); MouseText("mouse.use", "启用此位置", "Use target", "啟用此位置"); MouseText("mouse.cancel", "取消", "Cancel", "取消");
            // The countdown text has one {0} slot in each of its three versions, placed before the
            // seconds unit.
            MouseText("mouse.countdown", "{0} 秒后读取位置，请把鼠标移到目标按钮上…", "Reading position in {0}s. Point at the target button…", "{0} 秒後讀取位置，請將滑鼠移至目標按鈕…");
            MouseText("mouse.capturing", "正在识别目标，可随时取消…", "Identifying target. You can cancel at any time…", "正在識別目標，可隨時取消…");
            MouseText("mouse.automation", "方式：直接操作已识别的按钮", "Method: invoke the identified button", "方式：直接操作已識別的按鈕");
            MouseText("mouse.coordinates", "方式：点击目标窗口内的位置", "Method: click within the target window", "方式：點擊目標視窗內的位置");
            MouseText("mouse.sent", "点击请求已发送，请确认目标程序确实完成了拍摄。", "Click request sent. Check that the target application actually captured a photo.", "點擊請求已傳送，請確認目標程式確實完成拍攝。");
            // The menu name quoted here matches the menu.trigger text in Simplified Chinese,
            // Traditional Chinese and English. Renaming that menu means editing this sentence as
            // well.
            MouseText("error.mouse-missing", "虚拟鼠标目标未定位或已失效，请在关联触发菜单中重新定位。", "The virtual mouse target is missing or expired. Locate it again in Linked trigger.", "虛擬滑鼠目標未定位或已失效，請在關聯觸發選單中重新定位。");
            MouseText("error.mouse-capture", "无法定位。请将鼠标放在其他程序的可用按钮内，避开桌面、标题栏和 JallaRex 本身。", "Cannot locate the target. Point inside an enabled button in another app, away from the desktop, title bar and JallaRex.", "無法定位。請將滑鼠放在其他程式的可用按鈕內，避開桌面、標題列與 JallaRex 本身。");
            MouseText("error.mouse-permission", "目标程序拒绝访问。请以相同权限运行两个程序，然后重新定位。", "Access denied by the target. Run both apps with the same privileges, then locate again.", "目標程式拒絕存取。請以相同權限執行兩個程式，再重新定位。");
            MouseText("error.mouse-unavailable", "目标窗口已最小化、隐藏或按钮不可用。请恢复窗口/按钮后重试，无需置顶。", "The target is minimized, hidden or disabled. Restore the window/button; it need not be in front.", "目標視窗已最小化、隱藏或按鈕無法使用。請恢復視窗／按鈕後重試，無需置頂。");
            MouseText("error.mouse-changed", "目标窗口尺寸或显示缩放已变化。请重新定位，避免点错位置。", "The target size or display scale changed. Locate again to avoid clicking the wrong position.", "目標視窗尺寸或顯示縮放已改變。請重新定位，避免點錯位置。");
            MouseText("error.mouse-delivery", "点击请求失败或超时，结果未知，任务已停止且不会自动重试。请检查目标程序后重新定位。", "The click failed or timed out; its outcome is unknown. The task stopped without retrying. Check the target app and locate again.", "點擊請求失敗或逾時，結果未知，工作已停止且不會自動重試。請檢查目標程式後重新定位。");
        }

        /// <summary>
        /// Device-type texts in twelve languages. The pitch range of 0.001 to 100 mm with up to six
        /// decimals and the backlash ceiling of 220 µm are literals in these strings. The 220 µm
        /// ceiling is also stated in lbl_05_02 and error.backlash.
        /// </summary>
        static void AddDeviceTypeTranslations() {
            TriggerText("error.distance-pulse", "指定行程不足一个电机脉冲，无法移动。请增大总距离。", "The target distance is shorter than one motor pulse. Increase the total distance.", "Der vorgegebene Weg ist kürzer als ein Motorimpuls. Bitte die Gesamtstrecke erhöhen.", "La distance demandée est inférieure à un pas du moteur (une impulsion). Augmentez la distance totale.", "La distanza richiesta è inferiore a un impulso del motore. Aumentare la distanza totale.", "La distancia indicada es menor que un pulso del motor. Aumente la distancia total.", "指定距離がモーターの1パルス分に満たないため移動できません。総移動距離を増やしてください。", "지정 거리가 모터 한 펄스의 이동 거리보다 짧습니다. 총거리를 늘려 주세요.", "A distância indicada é inferior ao percurso de um impulso do motor. Aumente a distância total.", "De opgegeven afstand is kleiner dan één motorpuls. Vergroot de totale afstand.", "指定行程不足一個馬達脈衝，無法移動。請增加總距離。", "Podana odległość jest mniejsza niż przesunięcie przy jednym impulsie silnika. Zwiększ całkowitą odległość.");
            TriggerText("device.backlash", "请调整回程差。该设备的回程差须至少为一个可用步长，最大为 220 µm。", "Adjust backlash to at least one usable step and at most 220 µm for this device.", "Umkehrspiel zwischen einer nutzbaren Schrittweite und 220 µm einstellen.", "Réglez le jeu entre un pas utilisable et 220 µm.", "Regolare il gioco tra un passo utilizzabile e 220 µm.", "Ajuste la holgura entre un paso utilizable y 220 µm.", "バックラッシュを使用可能な最小ステップから220 µmまでに設定してください。", "백래시를 사용 가능한 최소 스텝부터 220 µm 사이로 조정하세요.", "Ajuste a folga entre um passo utilizável e 220 µm.", "Stel de speling in tussen één bruikbare stap en 220 µm.", "請調整回程差，範圍為一個可用步長至 220 µm。", "Ustaw luz od jednego dostępnego kroku do 220 µm.");
            TriggerText("device.type", "设备类型", "Device type", "Gerätetyp", "Type d’appareil", "Tipo di dispositivo", "Tipo de dispositivo", "機器の種類", "장치 유형", "Tipo de dispositivo", "Apparaattype", "裝置類型", "Typ urządzenia");
            TriggerText("device.pitch-unit", "mm/圈", "mm/turn", "mm/U", "mm/tour", "mm/giro", "mm/vuelta", "mm/回転", "mm/회전", "mm/volta", "mm/omw.", "mm/圈", "mm/obr.");
            TriggerText("device.pitch-label", "显微镜微调旋钮每转一圈的行程（mm）", "Microscope travel per full turn of the fine-focus knob (mm)", "Mikroskopweg pro Umdrehung des Feintriebs (mm)", "Course par tour de la molette de mise au point fine (mm)", "Corsa per giro della manopola micrometrica (mm)", "Recorrido por vuelta del mando de enfoque fino (mm)", "微動ハンドル1回転あたりの移動量（mm）", "미세 초점 손잡이 한 바퀴당 이동 거리 (mm)", "Curso por volta do botão de foco fino (mm)", "Verplaatsing per omwenteling van de fijninstelknop (mm)", "顯微鏡微調旋鈕每轉一圈的行程（mm）", "Przesuw na pełny obrót pokrętła mikrometrycznego (mm)");
            TriggerText("device.pitch-error", "请输入 0.001 至 100 mm，最多六位小数。", "Enter 0.001 to 100 mm, with up to six decimal places.", "0,001 bis 100 mm mit bis zu sechs Nachkommastellen eingeben.", "Saisissez de 0,001 à 100 mm avec six décimales au maximum.", "Immettere da 0,001 a 100 mm con massimo sei decimali.", "Introduzca de 0,001 a 100 mm con hasta seis decimales.", "0.001～100 mmを小数点以下6桁以内で入力してください。", "0.001~100 mm를 소수 여섯 자리까지 입력하세요.", "Introduza entre 0,001 e 100 mm com até seis casas decimais.", "Voer 0,001 tot 100 mm in met maximaal zes decimalen.", "請輸入 0.001 至 100 mm，最多六位小數。", "Wprowadź od 0,001 do 100 mm, maksymalnie sześć miejsc po przecinku.");
            TriggerText("device.step", "当前步长超出该设备的脉冲范围。请调整步长后重试。", "The step is outside this device’s pulse range. Adjust the step and try again.", "Schrittweite außerhalb des Impulsbereichs. Bitte anpassen.", "Le pas dépasse la plage d’impulsions. Ajustez-le.", "Il passo è fuori dall’intervallo di impulsi. Modificarlo.", "El paso está fuera del intervalo de pulsos. Ajústelo.", "ステップ幅がパルス範囲外です。調整してください。", "스텝이 펄스 범위를 벗어납니다. 스텝을 조정하세요.", "O passo está fora do intervalo de pulsos. Ajuste-o.", "De stap valt buiten het pulsbereik. Pas de stap aan.", "目前步長超出此裝置的脈衝範圍。請調整後重試。", "Krok wykracza poza zakres impulsów. Zmień krok.");
        }
    }
}
