/*
 * Backs a WPF user control whose grid, canvases, rectangles and paths come from
 * IndexedWatermark.xaml, with each named element exposed as an internal field for other code in
 * the assembly. The constructor calls InitializeComponent, which loads the markup once through
 * Application.LoadComponent. During that load WPF calls Connect with an integer id for each named
 * element, and the switch stores the element in its field. After loading, the constructor fills
 * two ImGearPixel values, exposed through TransparentColor and BrightColor, while DesignWidth and
 * DesignHeight report a constant 557 by 433 size. The contentLoaded flag is the one piece of state
 * that InitializeComponent and Connect share.
 */
#pragma warning disable 1591

namespace ImageGear.Evaluation {
    
    
    /// <summary>
    /// IndexedWatermark
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    internal sealed class IndexedWatermark : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 115 "IndexedWatermark.xaml"
        /// <summary>
        /// Filled by Connect for id 1. Like every element field here, it is null until
        /// InitializeComponent has loaded the markup. Because it is internal rather than private,
        /// any type in the assembly can read it, or overwrite it, after construction.
        /// </summary>
        internal System.Windows.Controls.Grid RootGrid;
        
        #line default
        #line hidden
        
        
        #line 119 "IndexedWatermark.xaml"
        /// <summary>
        /// Connect stores id 2 here. Code that runs during the markup load, before Connect reaches
        /// a given id, sees null in that field, so a canvas is safe to walk only once the
        /// constructor has returned.
        /// </summary>
        internal System.Windows.Controls.Canvas MainCanvas;
        
        #line default
        #line hidden
        
        
        #line 128 "IndexedWatermark.xaml"
        /// <summary>
        /// Ids 3 and 4 map to RectangleI and RectangleJ. The cast in Connect requires the element
        /// to be a Rectangle; any other element type throws InvalidCastException while the markup
        /// loads.
        /// </summary>
        internal System.Windows.Shapes.Rectangle RectangleI;
        
        #line default
        #line hidden
        
        
        #line 133 "IndexedWatermark.xaml"
        /// <summary>
        /// Id 4, the second of the two Rectangle fields connected before OverlayCanvas.
        /// </summary>
        internal System.Windows.Shapes.Rectangle RectangleJ;
        
        #line default
        #line hidden
        
        
        #line 141 "IndexedWatermark.xaml"
        /// <summary>
        /// Connected under id 5 and typed as Canvas. The paths after it take ids 6 onward.
        /// </summary>
        internal System.Windows.Controls.Canvas OverlayCanvas;
        
        #line default
        #line hidden
        
        
        #line 144 "IndexedWatermark.xaml"
        /// <summary>
        /// PathL (id 6) and PathM (id 7) are the only Path fields before the numbered series. From
        /// id 8 on, each WatermarkPath field carries the same number as its Connect id.
        /// </summary>
        internal System.Windows.Shapes.Path PathL;
        
        #line default
        #line hidden
        
        
        #line 145 "IndexedWatermark.xaml"
        /// <summary>
        /// Id 7, the last id whose field name carries no number, until PathQ at 65.
        /// </summary>
        internal System.Windows.Shapes.Path PathM;
        
        #line default
        #line hidden
        
        
        #line 146 "IndexedWatermark.xaml"
        /// <summary>
        /// First of the numbered paths: id 8 goes to WatermarkPath08, id 9 to WatermarkPath09, and
        /// so on. The suffix of any WatermarkPath field therefore names the case label that fills
        /// it.
        /// </summary>
        internal System.Windows.Shapes.Path WatermarkPath08;
        
        #line default
        #line hidden
        
        
        #line 147 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath09;
        
        #line default
        #line hidden
        
        
        #line 148 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath10;
        
        #line default
        #line hidden
        
        
        #line 149 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath11;
        
        #line default
        #line hidden
        
        
        #line 150 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath12;
        
        #line default
        #line hidden
        
        
        #line 151 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath13;
        
        #line default
        #line hidden
        
        
        #line 152 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath14;
        
        #line default
        #line hidden
        
        
        #line 153 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath15;
        
        #line default
        #line hidden
        
        
        #line 154 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath16;
        
        #line default
        #line hidden
        
        
        #line 155 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath17;
        
        #line default
        #line hidden
        
        
        #line 156 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath18;
        
        #line default
        #line hidden
        
        
        #line 157 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath19;
        
        #line default
        #line hidden
        
        
        #line 158 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath20;
        
        #line default
        #line hidden
        
        
        #line 159 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath21;
        
        #line default
        #line hidden
        
        
        #line 160 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath22;
        
        #line default
        #line hidden
        
        
        #line 161 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath23;
        
        #line default
        #line hidden
        
        
        #line 162 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath24;
        
        #line default
        #line hidden
        
        
        #line 163 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath25;
        
        #line default
        #line hidden
        
        
        #line 164 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath26;
        
        #line default
        #line hidden
        
        
        #line 165 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath27;
        
        #line default
        #line hidden
        
        
        #line 166 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath28;
        
        #line default
        #line hidden
        
        
        #line 167 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath29;
        
        #line default
        #line hidden
        
        
        #line 168 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath30;
        
        #line default
        #line hidden
        
        
        #line 169 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath31;
        
        #line default
        #line hidden
        
        
        #line 170 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath32;
        
        #line default
        #line hidden
        
        
        #line 171 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath33;
        
        #line default
        #line hidden
        
        
        #line 172 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath34;
        
        #line default
        #line hidden
        
        
        #line 173 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath35;
        
        #line default
        #line hidden
        
        
        #line 174 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath36;
        
        #line default
        #line hidden
        
        
        #line 175 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath37;
        
        #line default
        #line hidden
        
        
        #line 176 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath38;
        
        #line default
        #line hidden
        
        
        #line 177 "IndexedWatermark.xaml"
        /// <summary>
        /// Takes id 39, the slot a WatermarkPath39 would have used, so the numbered paths jump from
        /// 38 to 40. The same pattern repeats with RectangleO at 49, RectangleP at 58, RectangleU
        /// at 83, RectangleV at 92 and RectangleW at 99.
        /// </summary>
        internal System.Windows.Shapes.Rectangle RectangleN;
        
        #line default
        #line hidden
        
        
        #line 178 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath40;
        
        #line default
        #line hidden
        
        
        #line 179 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath41;
        
        #line default
        #line hidden
        
        
        #line 180 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath42;
        
        #line default
        #line hidden
        
        
        #line 181 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath43;
        
        #line default
        #line hidden
        
        
        #line 182 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath44;
        
        #line default
        #line hidden
        
        
        #line 183 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath45;
        
        #line default
        #line hidden
        
        
        #line 184 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath46;
        
        #line default
        #line hidden
        
        
        #line 185 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath47;
        
        #line default
        #line hidden
        
        
        #line 186 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath48;
        
        #line default
        #line hidden
        
        
        #line 187 "IndexedWatermark.xaml"
        /// <summary>
        /// Id 49, which is why WatermarkPath48 is followed by WatermarkPath50.
        /// </summary>
        internal System.Windows.Shapes.Rectangle RectangleO;
        
        #line default
        #line hidden
        
        
        #line 188 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath50;
        
        #line default
        #line hidden
        
        
        #line 189 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath51;
        
        #line default
        #line hidden
        
        
        #line 190 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath52;
        
        #line default
        #line hidden
        
        
        #line 191 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath53;
        
        #line default
        #line hidden
        
        
        #line 192 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath54;
        
        #line default
        #line hidden
        
        
        #line 193 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath55;
        
        #line default
        #line hidden
        
        
        #line 194 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath56;
        
        #line default
        #line hidden
        
        
        #line 195 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath57;
        
        #line default
        #line hidden
        
        
        #line 196 "IndexedWatermark.xaml"
        /// <summary>
        /// Id 58, so the path run continues at WatermarkPath59.
        /// </summary>
        internal System.Windows.Shapes.Rectangle RectangleP;
        
        #line default
        #line hidden
        
        
        #line 197 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath59;
        
        #line default
        #line hidden
        
        
        #line 198 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath60;
        
        #line default
        #line hidden
        
        
        #line 199 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath61;
        
        #line default
        #line hidden
        
        
        #line 200 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath62;
        
        #line default
        #line hidden
        
        
        #line 201 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath63;
        
        #line default
        #line hidden
        
        
        #line 202 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath64;
        
        #line default
        #line hidden
        
        
        #line 203 "IndexedWatermark.xaml"
        /// <summary>
        /// PathQ (65), RectangleR (66), RectangleS (67) and CanvasT (68) fill a four-id gap, so the
        /// numbered paths resume at WatermarkPath69.
        /// </summary>
        internal System.Windows.Shapes.Path PathQ;
        
        #line default
        #line hidden
        
        
        #line 204 "IndexedWatermark.xaml"
        /// <summary>
        /// Id 66, typed as Rectangle. A Path or Canvas reported under this id would make the cast
        /// in Connect throw.
        /// </summary>
        internal System.Windows.Shapes.Rectangle RectangleR;
        
        #line default
        #line hidden
        
        
        #line 210 "IndexedWatermark.xaml"
        /// <summary>
        /// Id 67, the second of the two consecutive rectangles between PathQ and CanvasT.
        /// </summary>
        internal System.Windows.Shapes.Rectangle RectangleS;
        
        #line default
        #line hidden
        
        
        #line 214 "IndexedWatermark.xaml"
        /// <summary>
        /// The third Canvas field, id 68. The Canvas cast in Connect rejects any other element type
        /// reported under this id.
        /// </summary>
        internal System.Windows.Controls.Canvas CanvasT;
        
        #line default
        #line hidden
        
        
        #line 217 "IndexedWatermark.xaml"
        /// <summary>
        /// Numbering resumes here, with suffix and id both 69 after CanvasT took 68.
        /// </summary>
        internal System.Windows.Shapes.Path WatermarkPath69;
        
        #line default
        #line hidden
        
        
        #line 218 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath70;
        
        #line default
        #line hidden
        
        
        #line 219 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath71;
        
        #line default
        #line hidden
        
        
        #line 220 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath72;
        
        #line default
        #line hidden
        
        
        #line 221 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath73;
        
        #line default
        #line hidden
        
        
        #line 222 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath74;
        
        #line default
        #line hidden
        
        
        #line 223 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath75;
        
        #line default
        #line hidden
        
        
        #line 224 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath76;
        
        #line default
        #line hidden
        
        
        #line 225 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath77;
        
        #line default
        #line hidden
        
        
        #line 226 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath78;
        
        #line default
        #line hidden
        
        
        #line 227 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath79;
        
        #line default
        #line hidden
        
        
        #line 228 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath80;
        
        #line default
        #line hidden
        
        
        #line 229 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath81;
        
        #line default
        #line hidden
        
        
        #line 230 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath82;
        
        #line default
        #line hidden
        
        
        #line 231 "IndexedWatermark.xaml"
        /// <summary>
        /// Id 83. WatermarkPath82 is directly followed by WatermarkPath84 because of it.
        /// </summary>
        internal System.Windows.Shapes.Rectangle RectangleU;
        
        #line default
        #line hidden
        
        
        #line 232 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath84;
        
        #line default
        #line hidden
        
        
        #line 233 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath85;
        
        #line default
        #line hidden
        
        
        #line 234 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath86;
        
        #line default
        #line hidden
        
        
        #line 235 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath87;
        
        #line default
        #line hidden
        
        
        #line 236 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath88;
        
        #line default
        #line hidden
        
        
        #line 237 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath89;
        
        #line default
        #line hidden
        
        
        #line 238 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath90;
        
        #line default
        #line hidden
        
        
        #line 239 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath91;
        
        #line default
        #line hidden
        
        
        #line 240 "IndexedWatermark.xaml"
        /// <summary>
        /// Id 92, nine ids after RectangleU.
        /// </summary>
        internal System.Windows.Shapes.Rectangle RectangleV;
        
        #line default
        #line hidden
        
        
        #line 241 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath93;
        
        #line default
        #line hidden
        
        
        #line 242 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath94;
        
        #line default
        #line hidden
        
        
        #line 243 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath95;
        
        #line default
        #line hidden
        
        
        #line 244 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath96;
        
        #line default
        #line hidden
        
        
        #line 245 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath97;
        
        #line default
        #line hidden
        
        
        #line 246 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath98;
        
        #line default
        #line hidden
        
        
        #line 247 "IndexedWatermark.xaml"
        /// <summary>
        /// Id 99, seven ids after RectangleV, so the path series skips 99 and continues at
        /// WatermarkPath100.
        /// </summary>
        internal System.Windows.Shapes.Rectangle RectangleW;
        
        #line default
        #line hidden
        
        
        #line 248 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath100;
        
        #line default
        #line hidden
        
        
        #line 249 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath101;
        
        #line default
        #line hidden
        
        
        #line 250 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath102;
        
        #line default
        #line hidden
        
        
        #line 251 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath103;
        
        #line default
        #line hidden
        
        
        #line 252 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath104;
        
        #line default
        #line hidden
        
        
        #line 253 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath105;
        
        #line default
        #line hidden
        
        
        #line 254 "IndexedWatermark.xaml"
        /// <summary>
        /// RectangleX (106) and RectangleY (107) take two consecutive ids, so WatermarkPath105 is
        /// followed directly by WatermarkPath108.
        /// </summary>
        internal System.Windows.Shapes.Rectangle RectangleX;
        
        #line default
        #line hidden
        
        
        #line 255 "IndexedWatermark.xaml"
        /// <summary>
        /// Id 107, the last non-path element; every id from 108 to 119 goes to a numbered path.
        /// </summary>
        internal System.Windows.Shapes.Rectangle RectangleY;
        
        #line default
        #line hidden
        
        
        #line 256 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath108;
        
        #line default
        #line hidden
        
        
        #line 257 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath109;
        
        #line default
        #line hidden
        
        
        #line 258 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath110;
        
        #line default
        #line hidden
        
        
        #line 259 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath111;
        
        #line default
        #line hidden
        
        
        #line 260 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath112;
        
        #line default
        #line hidden
        
        
        #line 261 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath113;
        
        #line default
        #line hidden
        
        
        #line 262 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath114;
        
        #line default
        #line hidden
        
        
        #line 263 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath115;
        
        #line default
        #line hidden
        
        
        #line 264 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath116;
        
        #line default
        #line hidden
        
        
        #line 265 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath117;
        
        #line default
        #line hidden
        
        
        #line 266 "IndexedWatermark.xaml"
        internal System.Windows.Shapes.Path WatermarkPath118;
        
        #line default
        #line hidden
        
        
        #line 267 "IndexedWatermark.xaml"
        /// <summary>
        /// Id 119 is the highest id with a case in Connect. An element reported with a larger id
        /// falls to the default branch and gets no field.
        /// </summary>
        internal System.Windows.Shapes.Path WatermarkPath119;
        
        #line default
        #line hidden
        
        /// <summary>
        /// Guard shared by InitializeComponent and Connect. InitializeComponent sets it before
        /// calling LoadComponent, so a second call returns without loading the markup again, and
        /// Connect's default branch also sets it. It starts false, so the constructor's first call
        /// always loads.
        /// </summary>
        private bool contentLoaded;

/// <summary>
/// Loads the markup first, which drives Connect for the named elements, then allocates the two
/// pixels. Anything that runs during the markup load and reads TransparentColor or BrightColor gets
/// null, because the pixel fields are assigned only after InitializeComponent returns.
/// </summary>
public IndexedWatermark() {
	// Must run before any element field is used, since this is the call that leads to Connect.
	// Calling it again later does nothing because of contentLoaded.
	InitializeComponent();
	// Built with the arguments 3 and 8, then written at indices 0, 1 and 2, so three components
	// are in use. The values written here, 0, 0 and 255, all lie within 0..255.
	transparentColor = new ImageGear.Core.ImGearPixel(3, 8);
	// The three index writes below set every component this class touches. No index other than 0,
	// 1 and 2 is used on either pixel.
	transparentColor[0] = 0;
	transparentColor[1] = 0;
	transparentColor[2] = 255;
	// Same construction arguments as transparentColor, with all three components set to 254.
	// Compared with transparentColor's 0, 0 and 255, the two pixels differ in every component, the
	// last one by just one step.
	brightColor = new ImageGear.Core.ImGearPixel(3, 8);
	brightColor[0] = 254;
	brightColor[1] = 254;
	brightColor[2] = 254;
}
        
        // Буферы для представления цвета прозрачности.
        private ImageGear.Core.ImGearPixel transparentColor;
        /// <summary>
        /// Private and assigned only in the constructor, so nothing in this class replaces the
        /// pixel after construction. BrightColor returns this field as it stands.
        /// </summary>
        private ImageGear.Core.ImGearPixel brightColor;

        /// <summary>
        /// Always 557, whatever the control's actual or requested width. With DesignHeight it gives
        /// an aspect ratio of 557/433, about 1.29. For example, fitting the design into an area 216
        /// units tall keeps the ratio at a width of about 216 × 557 / 433 ≈ 278.
        /// </summary>
        public int DesignWidth {
            get {
                return 557;
            }
        }

        /// <summary>
        /// Constant 433, paired with DesignWidth. Neither property reads layout state, so both
        /// report the same numbers before and after the markup loads and after any resize.
        /// </summary>
        public int DesignHeight {
            get {
                return 433;
            }
        }

        /// <summary>
        /// No setter, so callers cannot swap the pixel, only read it. It is null only in code that
        /// runs before the constructor's assignment, such as anything triggered during the markup
        /// load.
        /// </summary>
        public ImageGear.Core.ImGearPixel TransparentColor {
            get {
                return transparentColor;
            }
        }

        /// <summary>
        /// Same shape as TransparentColor but returns the 254, 254, 254 pixel. Both getters return
        /// the stored field and build no new pixel on each call.
        /// </summary>
        public ImageGear.Core.ImGearPixel BrightColor {
            get {
                return brightColor;
            }
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            global::System.Uri resourceLocater = new System.Uri(global::Drawing.Resources.StringDecoder.DecodeString(454670949), System.UriKind.Relative);
            
        #line 1 "IndexedWatermark.xaml"
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
            
        #line default
        #line hidden
        }
        
        /// <summary>
        /// Called by WPF during Application.LoadComponent, once for each element the markup marks
        /// with a connection id. The id picks a case that casts target to the field's declared type
        /// and stores it. As an explicit IComponentConnector implementation hidden from editor
        /// browsing, it is reachable only through that interface.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            // The id is copied into a local only to switch on it. Every case ends in return, so
            // each call writes at most one field.
            int e = connectionId;
            switch (e) {
                // Ids 1 and 2 take the grid and the first canvas. If the markup attached an
                // element of another type to id 1, the Grid cast would throw InvalidCastException
                // and the load would stop at that element.
                case 1:
                    this.RootGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 2:
                    this.MainCanvas = ((System.Windows.Controls.Canvas)(target));
                    return;
                case 3:
                    this.RectangleI = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 4:
                    this.RectangleJ = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 5:
                    this.OverlayCanvas = ((System.Windows.Controls.Canvas)(target));
                    return;
                case 6:
                    this.PathL = ((System.Windows.Shapes.Path)(target));
                    return;
                case 7:
                    this.PathM = ((System.Windows.Shapes.Path)(target));
                    return;
                case 8:
                    this.WatermarkPath08 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 9:
                    this.WatermarkPath09 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 10:
                    this.WatermarkPath10 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 11:
                    this.WatermarkPath11 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 12:
                    this.WatermarkPath12 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 13:
                    this.WatermarkPath13 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 14:
                    this.WatermarkPath14 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 15:
                    this.WatermarkPath15 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 16:
                    this.WatermarkPath16 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 17:
                    this.WatermarkPath17 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 18:
                    this.WatermarkPath18 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 19:
                    this.WatermarkPath19 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 20:
                    this.WatermarkPath20 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 21:
                    this.WatermarkPath21 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 22:
                    this.WatermarkPath22 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 23:
                    this.WatermarkPath23 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 24:
                    this.WatermarkPath24 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 25:
                    this.WatermarkPath25 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 26:
                    this.WatermarkPath26 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 27:
                    this.WatermarkPath27 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 28:
                    this.WatermarkPath28 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 29:
                    this.WatermarkPath29 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 30:
                    this.WatermarkPath30 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 31:
                    this.WatermarkPath31 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 32:
                    this.WatermarkPath32 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 33:
                    this.WatermarkPath33 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 34:
                    this.WatermarkPath34 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 35:
                    this.WatermarkPath35 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 36:
                    this.WatermarkPath36 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 37:
                    this.WatermarkPath37 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 38:
                    this.WatermarkPath38 = ((System.Windows.Shapes.Path)(target));
                    return;
                // Id 39 is a Rectangle, not a Path: the ids stay unbroken while the field types
                // change. For the numbered paths, the case label and the field suffix must agree
                // for a field to be findable by its number.
                case 39:
                    this.RectangleN = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 40:
                    this.WatermarkPath40 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 41:
                    this.WatermarkPath41 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 42:
                    this.WatermarkPath42 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 43:
                    this.WatermarkPath43 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 44:
                    this.WatermarkPath44 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 45:
                    this.WatermarkPath45 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 46:
                    this.WatermarkPath46 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 47:
                    this.WatermarkPath47 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 48:
                    this.WatermarkPath48 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 49:
                    this.RectangleO = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 50:
                    this.WatermarkPath50 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 51:
                    this.WatermarkPath51 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 52:
                    this.WatermarkPath52 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 53:
                    this.WatermarkPath53 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 54:
                    this.WatermarkPath54 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 55:
                    this.WatermarkPath55 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 56:
                    this.WatermarkPath56 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 57:
                    this.WatermarkPath57 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 58:
                    this.RectangleP = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 59:
                    this.WatermarkPath59 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 60:
                    this.WatermarkPath60 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 61:
                    this.WatermarkPath61 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 62:
                    this.WatermarkPath62 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 63:
                    this.WatermarkPath63 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 64:
                    this.WatermarkPath64 = ((System.Windows.Shapes.Path)(target));
                    return;
                // Ids 65 through 68 form the longest run of unnumbered elements after the first
                // seven ids: a Path, two Rectangles and a Canvas.
                case 65:
                    this.PathQ = ((System.Windows.Shapes.Path)(target));
                    return;
                case 66:
                    this.RectangleR = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 67:
                    this.RectangleS = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 68:
                    this.CanvasT = ((System.Windows.Controls.Canvas)(target));
                    return;
                // From here the case label and the WatermarkPath suffix match again, starting at
                // 69.
                case 69:
                    this.WatermarkPath69 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 70:
                    this.WatermarkPath70 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 71:
                    this.WatermarkPath71 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 72:
                    this.WatermarkPath72 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 73:
                    this.WatermarkPath73 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 74:
                    this.WatermarkPath74 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 75:
                    this.WatermarkPath75 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 76:
                    this.WatermarkPath76 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 77:
                    this.WatermarkPath77 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 78:
                    this.WatermarkPath78 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 79:
                    this.WatermarkPath79 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 80:
                    this.WatermarkPath80 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 81:
                    this.WatermarkPath81 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 82:
                    this.WatermarkPath82 = ((System.Windows.Shapes.Path)(target));
                    return;
                // RectangleU at 83, then RectangleV at 92 and RectangleW at 99, each break the
                // path run with a single Rectangle id.
                case 83:
                    this.RectangleU = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 84:
                    this.WatermarkPath84 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 85:
                    this.WatermarkPath85 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 86:
                    this.WatermarkPath86 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 87:
                    this.WatermarkPath87 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 88:
                    this.WatermarkPath88 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 89:
                    this.WatermarkPath89 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 90:
                    this.WatermarkPath90 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 91:
                    this.WatermarkPath91 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 92:
                    this.RectangleV = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 93:
                    this.WatermarkPath93 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 94:
                    this.WatermarkPath94 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 95:
                    this.WatermarkPath95 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 96:
                    this.WatermarkPath96 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 97:
                    this.WatermarkPath97 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 98:
                    this.WatermarkPath98 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 99:
                    this.RectangleW = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 100:
                    this.WatermarkPath100 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 101:
                    this.WatermarkPath101 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 102:
                    this.WatermarkPath102 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 103:
                    this.WatermarkPath103 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 104:
                    this.WatermarkPath104 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 105:
                    this.WatermarkPath105 = ((System.Windows.Shapes.Path)(target));
                    return;
                // Two Rectangle ids in a row, 106 and 107, so the next numbered path is
                // WatermarkPath108.
                case 106:
                    this.RectangleX = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 107:
                    this.RectangleY = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 108:
                    this.WatermarkPath108 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 109:
                    this.WatermarkPath109 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 110:
                    this.WatermarkPath110 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 111:
                    this.WatermarkPath111 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 112:
                    this.WatermarkPath112 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 113:
                    this.WatermarkPath113 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 114:
                    this.WatermarkPath114 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 115:
                    this.WatermarkPath115 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 116:
                    this.WatermarkPath116 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 117:
                    this.WatermarkPath117 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 118:
                    this.WatermarkPath118 = ((System.Windows.Shapes.Path)(target));
                    return;
                // The last case with a field. Ids 108 through 119 all go to paths with matching
                // suffixes.
                case 119:
                    this.WatermarkPath119 = ((System.Windows.Shapes.Path)(target));
                    return;
                // Any id with no case, such as 0 or 120, stores no element and instead sets
                // contentLoaded, so a later InitializeComponent call returns without loading. An
                // element reported under such an id is not kept in any field, and no exception is
                // raised for it.
                default:
                    this.contentLoaded = true;
                    return;
            }
        }
    }
}
