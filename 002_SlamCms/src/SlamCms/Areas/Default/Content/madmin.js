/* SlamCms layout: wires the side bar toggle of the top bar. */
(function ($) {
  if (!$ || !$.fn.pageslide) return;
  $(function () { $('#topbar .sidebar-toggle').pageslide(); });
})(window.jQuery);
