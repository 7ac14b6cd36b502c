/* SlamCms layout: shows the dates written by Html.Timago (abbr.timeago, title in UTC) as
   "n minutes ago". */
(function () {
  function ago(date) {
    var s = Math.round((new Date() - date) / 1000);
    if (isNaN(s)) return null;
    var units = [[86400, 'day'], [3600, 'hour'], [60, 'minute'], [1, 'second']];
    for (var i = 0; i < units.length; i++) {
      var n = Math.floor(Math.abs(s) / units[i][0]);
      if (n >= 1 || i == units.length - 1) return n + ' ' + units[i][1] + (n == 1 ? '' : 's') + (s < 0 ? ' from now' : ' ago');
    }
  }
  function run() {
    var abbrs = document.getElementsByTagName('abbr');
    for (var i = 0; i < abbrs.length; i++) {
      if ((' ' + abbrs[i].className + ' ').indexOf(' timeago ') < 0) continue;
      var text = ago(new Date(abbrs[i].getAttribute('title')));
      if (text) abbrs[i].innerHTML = text;
    }
  }
  if (document.readyState == 'loading') document.addEventListener('DOMContentLoaded', run); else run();
})();
