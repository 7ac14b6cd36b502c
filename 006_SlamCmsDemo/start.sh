#!/bin/bash
# Starts the demo site at http://127.0.0.1:8080/ :
#   1. builds the site (its bin/ and its copied area views);
#   2. creates the content database (SQLite, through the SQL Server stand-in) from
#      001_SlamCms/sql/SlamCms.sql and 006_SlamCmsDemo/sql/DemoData.sql;
#   3. starts the SharePoint stand-in on 127.0.0.1:8090 (when it builds);
#   4. starts fastcgi-mono-server4 on 127.0.0.1:9000 and nginx on 127.0.0.1:8080.
# Everything runs in the background; pids and logs are in 006_SlamCmsDemo/.run/.
#
# Usage: 006_SlamCmsDemo/start.sh          start (stops a running demo first)
#        006_SlamCmsDemo/start.sh stop     stop
# Set SKIP_BUILD=1 to start without building.
set -e

DEMO=$(cd "$(dirname "$0")" && pwd)
ROOT=$(dirname "$DEMO")
SITE=$DEMO/src/Web
RUN=$DEMO/.run
DATABASE=$SITE/App_Data/SlamCmsDemo.db

stop_pid() {
	if [ -f "$RUN/$1.pid" ]; then
		pid=$(cat "$RUN/$1.pid")
		if kill -0 "$pid" 2>/dev/null; then
			kill "$pid" 2>/dev/null || true
			echo "stopped $1 ($pid)"
		fi
		rm -f "$RUN/$1.pid"
	fi
}

stop() {
	if [ -f "$RUN/nginx.pid" ]; then
		nginx -p "$DEMO/" -c "$DEMO/nginx.conf" -e "$RUN/nginx-error.log" -s stop 2>/dev/null || true
		echo "stopped nginx"
	fi
	stop_pid fastcgi
	stop_pid sharepoint
}

wait_for_port() {
	i=0
	while ! (echo > "/dev/tcp/127.0.0.1/$1") 2>/dev/null && [ $i -lt 60 ]; do
		sleep 1
		i=$((i + 1))
	done
}

if [ "$1" = "stop" ]; then
	stop
	exit 0
fi

stop
mkdir -p "$RUN/nginx"

# 1. Build.
if [ "$SKIP_BUILD" != "1" ]; then
	# The site project builds everything the site needs (SlamCms, the demo's content types, the
	# stand-ins) into src/Web/bin and copies the area views.
	dotnet build "$DEMO/SlamCmsDemo.Web.csproj"
fi
# jQuery (npm) for the layout's local fallback, when its CDN can't be reached.
if [ ! -f "$SITE/Scripts/jquery.min.js" ] && (cd "$RUN" && npm pack jquery@1.12.4 >/dev/null 2>&1); then
	mkdir -p "$SITE/Scripts"
	tar -xzf "$RUN/jquery-1.12.4.tgz" -O package/dist/jquery.min.js > "$SITE/Scripts/jquery.min.js"
fi

# 2. The database, created afresh by the stand-in from the T-SQL scripts.
SCRIPTS="\"$ROOT/001_SlamCms/sql/SlamCms.sql\""
if [ -f "$DEMO/sql/DemoData.sql" ]; then
	SCRIPTS="$SCRIPTS, \"$DEMO/sql/DemoData.sql\""
else
	echo "warning: $DEMO/sql/DemoData.sql not found, the database has no content"
fi
csharp -r:"$SITE/bin/Mono.Data.Sqlite.dll" -r:"$SITE/bin/SlamCms.Stubs.SqlServer.dll" \
	-e "SlamCms.Stubs.SqlServer.SqlServerProviderFactory.CreateDatabase(\"$DATABASE\", $SCRIPTS);"
echo "database: $DATABASE"
# The site's caches of SharePoint files (and of failed fetches) start empty with the fresh data.
rm -rf "$SITE/App_Data/Documents" "$SITE/App_Data/Images"

# 3. The SharePoint stand-in (its lists and files are kept in .run/SharePointData).
SHAREPOINT_PROJECT=$ROOT/stubs/SharePointServer/SharePointServer.csproj
if [ -f "$SHAREPOINT_PROJECT" ] && dotnet build "$SHAREPOINT_PROJECT" -o "$RUN/SharePointServer" >"$RUN/sharepoint-build.log" 2>&1; then
	rm -rf "$RUN/SharePointData"
	mkdir -p "$RUN/SharePointData"
	if [ -d "$DEMO/sharepoint" ]; then
		cp -R "$DEMO/sharepoint/." "$RUN/SharePointData/"
	fi
	nohup mono "$RUN/SharePointServer/SharePointServer.exe" 8090 "$RUN/SharePointData" >"$RUN/sharepoint.log" 2>&1 &
	echo $! > "$RUN/sharepoint.pid"
	echo "SharePoint stand-in: http://127.0.0.1:8090/ (log: $RUN/sharepoint.log)"
else
	echo "warning: the SharePoint stand-in did not build (see $RUN/sharepoint-build.log); starting without it"
fi

# 4. The site: fastcgi-mono-server4 behind nginx.
export MONO_IOMAP=all
nohup fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:9000 /printlog=true \
	>"$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
wait_for_port 9000
nginx -p "$DEMO/" -c "$DEMO/nginx.conf" -e "$RUN/nginx-error.log"

echo "demo site: http://127.0.0.1:8080/ (logs in $RUN; stop with $0 stop)"
