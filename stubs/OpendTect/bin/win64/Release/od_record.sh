# Part of the stand-in OpendTect installation: sourced by each stand-in program, it records that the
# program ran and with which arguments, as one line: the program's name, then each argument, tab-separated.
# The line goes to $OD_STANDIN_RUNLOG if set, else to runs.log beside the programs.
log="${OD_STANDIN_RUNLOG:-$(dirname "$0")/runs.log}"
line=$(basename "$0")
for arg in "$@"; do
	line=$(printf '%s\t%s' "$line" "$arg")
done
printf '%s\n' "$line" >> "$log"
