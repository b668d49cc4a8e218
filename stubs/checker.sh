#!/bin/sh
# Stand-in for the editor's checker: adds the /v: IDs to components.txt, or with /u removes them,
# failing with the file as it was when one of them is not registered.
ids= u=
for a
do
    case $a in
        /v:*) ids=$(echo "${a#/v:}" | tr , '\n') ;;
        /u) u=1 ;;
    esac
done
touch components.txt
[ -z "$ids" ] && exit
if [ -z "$u" ]
then
    echo "$ids" >> components.txt
    exit
fi
for id in $ids
do
    grep -qxF "$id" components.txt || exit 1
done
echo "$ids" | grep -vxF -f - components.txt > components.tmp
mv components.tmp components.txt
